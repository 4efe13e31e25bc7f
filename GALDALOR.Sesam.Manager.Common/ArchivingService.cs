/*
 * Builds a zip archive from a list of ArchiveFile entries with DotNetZip and writes it to a stream
 * the caller supplies. The two public methods differ only in how each entry is added: Archive adds
 * single files or empty directory entries, while ArchiveDirectory adds whole directories. Both
 * store the cancellation callback in a shared field, then pass their add delegate to the private
 * Archive, whose DotNetZip progress handlers poll the callback through that field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Ionic.Zip;

namespace GALDALOR.Sesam.Manager.Common
{
   /// <summary>
   /// 压缩服务
   /// </summary>
   public class ArchivingService : IArchivingService
   {
      #region Fields

      /// <summary>
      /// 用来查询某个操作是否取消的回调
      /// </summary>
      private IsCancelledCallback _isCancelled;

      #endregion

      #region Methods
      /// <summary>
      /// 将一组文件压缩成压缩文件
      /// </summary>
      /// <param name="outputStream">压缩文件的输出流</param>
      /// <param name="files">要压缩的一批文件</param>
      /// <param name="isCancelled">用来查询某个操作是否取消的回调</param>
      public void Archive(Stream outputStream, IEnumerable<ArchiveFile> files, IsCancelledCallback isCancelled)
      {
         // The callback is kept on the instance because the progress handlers read it, so each
         // call replaces whatever the previous call stored.
         _isCancelled = isCancelled;
         Action<ArchiveFile, ZipFile> addFileTo =
             delegate(ArchiveFile file, ZipFile zip)
             {
                // A source whose file-name part is empty, such as one ending in a separator, takes
                // the directory branch; if DirectoryPathInArchive is also blank, nothing is added
                // for that entry.
                if (IsFile(file.Source))
                {
                   zip.AddFile(file.Source, file.DirectoryPathInArchive);
                }
                else if (!string.IsNullOrWhiteSpace(file.DirectoryPathInArchive))
                {
                   // this is an empty directory
                   zip.AddDirectoryByName(file.DirectoryPathInArchive);
                }
             };

         Archive(outputStream, files, addFileTo);
      }

      /// <summary>
      /// 将一组文件压缩成压缩文件
      /// </summary>
      /// <param name="outputStream">压缩文件的输出流</param>
      /// <param name="directories">要压缩的一批文件</param>
      /// <param name="isCancelled">用来查询某个操作是否取消的回调</param>
      public void ArchiveDirectory(Stream outputStream, IEnumerable<ArchiveFile> directories, IsCancelledCallback isCancelled)
      {
         _isCancelled = isCancelled;
         Action<ArchiveFile, ZipFile> addFileTo =
             (dir, zip) => zip.AddDirectory(dir.Source, dir.DirectoryPathInArchive);
         Archive(outputStream, directories, addFileTo);
      }

      /// <summary>
      /// 将一组文件压缩成压缩文件
      /// </summary>
      /// <param name="outputStream">Output Stream</param>
      /// <param name="files">要压缩的一批文件</param>
      /// <param name="addFileTo">压缩方法</param>
      private void Archive(Stream outputStream, IEnumerable<ArchiveFile> files, Action<ArchiveFile, ZipFile> addFileTo)
      {
         using (var zip = new ZipFile())
         {
            zip.SaveProgress += this.ZipSaveProgress;
            zip.AddProgress += this.ZipAddProgress;
            IonicZipWorkItem14087Workaround(zip); // see below

            zip.Comment = "This zip was created at " + DateTime.Now.ToString("G");

            foreach (var file in files)
            {
               // If adding one entry throws ArgumentException or FileNotFoundException, that entry
               // is dropped and the loop moves on to the next.
               try
               {
                  // Sources that exist neither as a file nor as a directory are skipped without
                  // error, so the archive holds only what was on disk when this loop reached them.
                  if (!(File.Exists(file.Source) || Directory.Exists(file.Source)))
                  {
                     continue;
                  }

                  addFileTo(file, zip);
               }
               catch (ArgumentException)
               {
               }
               catch (FileNotFoundException)
               {
               }
            }           

            // The archive is written out only here, after every entry has been added; the using
            // block disposes the ZipFile, but this code does not close outputStream.
            zip.Save(outputStream);
         }
      }

      private void ZipAddProgress(object sender, AddProgressEventArgs e)
      {
         // With no callback, the operation cannot be cancelled; otherwise every progress event
         // asks the callback again and copies its answer into Cancel.
         if (_isCancelled == null)
         {
            return;
         }
         e.Cancel = _isCancelled();
      }

      /// <summary>
      /// Check whether user cancelled this operation
      /// </summary>
      /// <param name="sender">Sender </param>
      /// <param name="e">Event args</param>
      private void ZipSaveProgress(object sender, SaveProgressEventArgs e)
      {
         if (_isCancelled == null)
         {
            return;
         }
         e.Cancel = _isCancelled();
      }

      /// <summary>
      /// Workaround for bug #14087 in Ionic.Zip <see href="http://dotnetzip.codeplex.com/workitem/14087">#14087</see>
      /// </summary>
      /// <param name="zip">zip file instance</param>
      private static void IonicZipWorkItem14087Workaround(ZipFile zip)
      {
         // A threshold of -1 turns off DotNetZip's parallel deflate, so entries are compressed on
         // a single thread.
         zip.ParallelDeflateThreshold = -1;
      }

      /// <summary>
      /// 检查一个文件是不是文件
      /// </summary>
      /// <param name="path">
      /// The path.
      /// </param>
      /// <returns>
      /// 是文件，则返回True
      /// </returns>
      [SuppressMessage("Microsoft.Usage",  "CA2233:OperationsShouldNotOverflow", MessageId = "path + 1", Justification = "Reviewed. Suppression is OK here.")]
      private static bool IsFile(string path)
      {
         // Example: a path ending in "a.txt" yields the name "a.txt" and returns true, while a
         // path ending in a directory separator yields an empty name and returns false.
         return !string.IsNullOrWhiteSpace(Path.GetFileName(path));
      }
      #endregion
   }
}
