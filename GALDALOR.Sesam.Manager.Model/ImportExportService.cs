/*
 * Reads and writes Job objects as script, XML or zip files. Exports serialize the job, then
 * post-process the written file: they filter job properties or rewrite paths to be relative, and
 * add a header comment naming the version, time and user. Zip exports pass the workspace or a list
 * of files to an archiving service resolved from the service container. Script imports (.js, or
 * .jnl converted to .js) are split into blocks and executed against the target job inside one undo
 * transaction. XML and zip imports deserialize a second job, then move its activities, selected
 * properties and attachments into the target inside one undo transaction.
 */
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.Serialization;
using GALDALOR.Commons.ObservableModel.UndoRedo;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Script;
using GALDALOR.Sesam.Manager.Model.Services;
using GALDALOR.Sesam.Manager.Model.Utilities;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Threading;
using SysConfig = System.Configuration;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Commons.ExecutionModel;

namespace GALDALOR.Sesam.Manager.Model
{
    public partial class ImportExportService : IImportExportService
    {
        private readonly IOptionsService _optionsService;
        private readonly IScriptConvertService _scriptConvertService;

        private readonly ISerializationService _serializationService;

        /// <summary>
        /// Full paths of .js files currently being imported, compared case-insensitively;
        /// ImportJs(fileName, job) adds before executing and removes in finally, so a nested import
        /// of a file already in progress throws instead of recursing.
        /// </summary>
        private readonly HashSet<string> _jsImportsInProgress = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public delegate void ZipDelegate(string fileName, Job job);

        /// <summary>
        /// Used by ImportZip to run UnzipJob asynchronously through BeginInvoke/EndInvoke.
        /// </summary>
        public delegate Job UnzipDelegate(string fileName, Job job);

        public ImportExportService(IOptionsService optionsService,
            ISerializationService serializationService,
            IScriptConvertService scriptConvertService)
        {
            _optionsService = optionsService;
            _serializationService = serializationService;
            _scriptConvertService = scriptConvertService;
        }

        /// <summary>
        /// Property names copied from the imported job by CopyJobProperty through reflection; each
        /// must also be a public settable property of the target job's runtime type.
        /// </summary>
        public static readonly string[] CopiedPropertyName = new[]
        {
            "Comments",
            "Description",
            "InputFileLocation",
            "DefaultSuperElementNumber",
            "DefaultTopSuperElementNumber",
            "DefaultOutputFileType",
            "DefaultSuperElementKey"
        };

        #region IImportExportService Members

        public void ExportJs(string fileName, Job job)
        {
            using (var writer = new StreamWriter(fileName))
            using (new CustomScriptSerializeScope(job))
            {
                // The header is flushed before the serializer writes to BaseStream, so the comment
                // line lands ahead of the script instead of after it.
                writer.WriteLine("// " + GetExportComment());
                writer.Flush();
                _serializationService.Serialize(job,  writer.BaseStream, SerializationFormat.Script);
            }

            // ReadLines is lazy; the ToList after filtering loads every line before WriteAllLines
            // reopens the same file for writing.
            var lines = File.ReadLines(fileName);

            // Remove extra script
            lines = ScriptManager.FilterJobProperties(lines).ToList();

            if (_optionsService.Retrieve().UseRelativePath)
            {
                // Strips the workspace from each line case-insensitively, e.g.
                // "C:\Work\Job\model.fem" with Workspace "C:\Work\Job\" becomes "model.fem".
                lines = lines.Select(script => script.Replace(job.Workspace, string.Empty, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// Header text shared by the script and XML exports: version, local time to the second, and
        /// current user name.
        /// </summary>
        private static string GetExportComment()
        {
            return string.Format("Exported using: Sesam Manager V{0} started {1} by {2}",
                GALDALOR.Sesam.Manager.Common.VersionHelper.GetSesamStyleVersionNumber(),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                UserHelper.GetCurrentUserName()
                );
        }

        public void ExportXml(string fileName, Job job)
        {
            var fileInfo = new FileInfo(fileName);
            // Directory is null only for a root path; otherwise the output folder is created
            // before XmlWriter opens the file.
            if (fileInfo.Directory != null)
            {
                IOHelper.EnsureFolderExists(fileInfo.Directory.FullName);
            }

            var dataContract = new XmlObjectSerializer(null);
            using (var writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
            {
                dataContract.Serialize(job, writer);
            }

            if (_optionsService.Retrieve().UseRelativePath)
            {
                // Rewrites the file already on disk, so the header comment is added afterwards by
                // reloading it.
                DataAccessUtility.ChangePathsToRelative(fileName);
            }

            var node = XDocument.Load(fileName);
            var comment = new XComment(GetExportComment());
            // Inserting before the document's first node makes the comment the first node of the
            // saved file.
            node.FirstNode.AddBeforeSelf(comment);
            node.Save(fileName, SaveOptions.None);
        }

        public void ExportZip(string zipFileName, Job job, IsCancelledCallback isCancelled)
        {
            var zipStream = new FileStream(zipFileName, FileMode.Create);
            var zipService = ServiceContainer.Current.TryResolve<IArchivingService>();
            // The whole workspace goes in as a single ArchiveFile with no archive path.
            zipService.ArchiveDirectory(zipStream, new List<ArchiveFile> { new ArchiveFile(job.Workspace, null) }, isCancelled);

            zipStream.Close();
        }

        /// <summary>
        /// Each file is stored under its workspace-relative directory, e.g. PathInWorkspace
        /// "C:\W\Sub\a.fem" with Workspace "C:\W\" gives "Sub\"; entries whose PathInWorkspace has
        /// no directory part are not added.
        /// </summary>
        public void ExportZip(string zipFileName, Job job, IEnumerable<FilePathTuple> filesToZip, IsCancelledCallback isCanceled)
        {
            var filesInfo = new List<ArchiveFile>();
            foreach (FilePathTuple fileToZip in filesToZip)
            {
                string pathInWorkSpace = fileToZip.PathInWorkspace;
                string directory = Path.GetDirectoryName(pathInWorkSpace);
                if (!String.IsNullOrWhiteSpace(directory))
                {
                    directory = IOHelper.AppendBackslash(Path.GetDirectoryName(pathInWorkSpace));
                    filesInfo.Add(new ArchiveFile(fileToZip.ActualPath, FlattenPath(job.Workspace, directory)));
                }
            }

            var zipStream = new FileStream(zipFileName, FileMode.Create);
            var zipService = ServiceContainer.Current.TryResolve<IArchivingService>();

            zipService.Archive(zipStream, filesInfo, isCanceled);

            zipStream.Close();
        }

        public void ImportJnl(string fileName, Job targetJob)
        {
            var originalScirpt = File.ReadAllText(fileName);
            var fileInfo = new FileInfo(fileName);
            // The .jnl text is converted to .js, with the source file's folder passed as the last
            // argument.
            var newScript = _scriptConvertService.Convert(originalScirpt, ".jnl", ".js", null, null, fileInfo.Directory.FullName);

            ImportJnl(newScript, targetJob, fileName);
        }

        public void ImportJnl(string content, Job job, string fileName)
        {
            // The call text becomes the undo description, recording the import as a script line.
            var code = string.Format("ImportJnl(@\"{0}\");", fileName);

            ImportJs(job, code, "Import Jnl", content);
        }

        /// <summary>
        /// Shared by the .js and .jnl imports; the content is executed, not deserialized.
        /// </summary>
        private static void ImportJs(Job job, string description, string title, string content)
        {
            var newScript = RemoveNameAndWorkspaceCommand(content);
            var scriptBlocks = ScriptManager.SplitScript(newScript);

            // An empty script returns before any undo transaction is opened.
            if (!scriptBlocks.Any())
            {
                //If the script is no content, ignore the import;
                return;
            }

            // With no target job, the script must start by opening or creating one; with a target,
            // a leading open/create block is dropped so the blocks run in the given job.
            if (job == null && scriptBlocks.First().Type != ScriptManager.ScriptType.OpenOrCreateJob)
            {
                scriptBlocks.Insert(0,
                                    new ScriptBlock(ScriptManager.ScriptType.OpenOrCreateJob, "CreateJob();"));
            }
            else if (job != null && scriptBlocks.First().Type == ScriptManager.ScriptType.OpenOrCreateJob)
            {
                scriptBlocks.RemoveAt(0);
            }

            // Undo history is per job; with no target, the global id selects the shared stack.
            var jobId = job == null ? JobManager.GlobalId : job.Uid;
            var undoService = ServiceContainer.Current.Resolve<IUndoRedoService>(jobId);
            var undoDescription = new UndoDescription(description, title);
            // The transaction is committed only when execution reports success; a false result is
            // turned into an exception, and both paths cancel it in finally before the exception
            // propagates.
            bool succeed = false;
            try
            {
                undoService.BeginUndoTransaction(undoDescription);
                string error;
                if (!ScriptManager.Execute(jobId, scriptBlocks, false, out error))
                {
                    throw new InvalidOperationException(error);
                }
                succeed = true;
            }
            finally
            {
                if (succeed)
                {
                    undoService.EndUndoTransaction();
                }
                else
                {
                    undoService.CancelUndoTransaction();
                }
            }
        }

        public void ImportJs(string fileName, Job job)
        {
            // Normalizing to a full path lets relative and absolute spellings of one file collide
            // in the set.
            var fullName = Path.GetFullPath(fileName);
            if (!_jsImportsInProgress.Add(fullName))
            {
                throw new InvalidOperationException(string.Format("The script, {0}, is already being imported.", fileName));
            }

            try
            {
                var code = string.Format("ImportJs(@\"{0}\");", fileName);
                ImportJs(job, code, "Import Js", File.ReadAllText(fileName));
            }
            finally
            {
                _jsImportsInProgress.Remove(fullName);
            }
        }

        public void ImportXml(string fileName, Job job)
        {
            var fromJob = DeserializeJob(fileName);
            fromJob.ClearAllServices();

            CopyJobContent(string.Format("ImportXml(@\"{0}\");", fileName),
                           "Import Xml",
                           job,
                           fromJob);
        }

        /// <summary>
        /// Blocks the caller until the archive is read, then merges the loaded job into the target.
        /// </summary>
        public void ImportZip(string fileName, Job job)
        {
            var unZipFunc = new UnzipDelegate(UnzipJob);
            // UnzipJob runs on a thread-pool thread; the calling thread polls for completion every
            // 100 ms.
            IAsyncResult unzipAsyncResult = unZipFunc.BeginInvoke(fileName, job, null, 100);

            while (!unzipAsyncResult.IsCompleted)
            {
                Thread.Sleep(100);
                // WPF is loaded only in the program (Mono has none): the dispatcher pumping is kept in its own method.
                if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework"))
                {
                    UpdateMainWindowLayout();
                }
            }
            // EndInvoke rethrows any exception raised inside UnzipJob.
            Job otherJob = unZipFunc.EndInvoke(unzipAsyncResult);

            // Null means no .xml entry in the archive deserialized to a Job.
            if (otherJob == null)
            {
                throw new InvalidOperationException(
                    "Can not find any job definition file in the Zip, please make sure the zip file is valid.");
            }

            CopyJobContent(string.Format("ImportZip(@\"{0}\");", fileName),
                           "Import Zip",
                           job,
                           otherJob);
        }

        /// <summary>
        /// Blocks until the UI thread has updated the main window layout; does nothing when no WPF
        /// Application exists.
        /// </summary>
        private static void UpdateMainWindowLayout()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    Application.Current.MainWindow.UpdateLayout();
                }));
            }
        }

        /// <summary>
        /// Tries each .xml entry in turn, extracting it to a fresh temp folder named by a GUID; the
        /// first one that deserializes to a Job ends the loop. Exceptions for an entry are
        /// swallowed and the next entry is tried. Returns null when none succeeds.
        /// </summary>
        public Job UnzipJob(string fileName, Job job)
        {
            Job loadJob = null;
            using (var jobZipFile = ZipFile.Read(fileName))
            {
                ICollection<ZipEntry> selectEntries = jobZipFile.SelectEntries("name=*.xml", string.Empty);
                foreach (ZipEntry zipEntry in selectEntries)
                {
                    try
                    {
                        var strTmpDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());

                        // Skips entries whose name resolves outside the temp folder, such as one
                        // beginning with "..\".
                        if (!IsInsideFolder(strTmpDir, zipEntry.FileName))
                        {
                            continue;
                        }

                        Directory.CreateDirectory(strTmpDir);

                        zipEntry.Extract(strTmpDir, ExtractExistingFileAction.OverwriteSilently);

                        loadJob = DeserializeJob(Path.Combine(strTmpDir, zipEntry.FileName));

                        if (loadJob != null)
                        {
                            loadJob.ClearAllServices();
                            // Removal only changes the in-memory archive, since it is never saved;
                            // it keeps the job definition and files named after the job, e.g.
                            // "Job1.js" via pattern "name=Job1.*", out of the workspace
                            // extraction.
                            jobZipFile.RemoveEntry(zipEntry);
                            jobZipFile.RemoveSelectedEntries("name=" + loadJob.Name + ".*");
                            foreach (ZipEntry entry in jobZipFile.Entries)
                            {
                                // The same containment check applies against the target job's
                                // workspace before each remaining entry is extracted.
                                if (IsInsideFolder(job.Workspace, entry.FileName))
                                {
                                    entry.Extract(job.Workspace, ExtractExistingFileAction.OverwriteSilently);
                                }
                            }
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return loadJob;
        }

        #endregion 

        /// <summary>
        /// Returns null when no serialization service is set or the result is not a Job.
        /// </summary>
        private Job DeserializeJob(string xmlFile)
        {
            Job fromJob = null;

            // using statement will dispose a StreamReader before a deserialized Job connect with it..
            var sr = new StreamReader(xmlFile);
            using (var stream = sr.BaseStream)
            {
            if (_serializationService != null)
                fromJob = _serializationService.Deserialize(stream, SerializationFormat.Xml) as Job;
                }
           
            return fromJob;
        }

        /// <summary>
        /// Wraps the activity move, the property copy and the variable binding in one undo
        /// transaction on the target job; any exception cancels it.
        /// </summary>
        private static void CopyJobContent(string description, string title, Job toJob, Job fromJob)
        {
            var undoService = ServiceContainer.Current.Resolve<IUndoRedoService>(toJob.Uid);
            bool succeed = false;
            try
            {
                undoService.BeginUndoTransaction(new UndoDescription(description, title));
                CopyJobContent(fromJob, toJob);
                CopyJobProperty(fromJob, toJob);
                // Binding starts at the target job itself and walks all activities, including the
                // ones just moved.
                BindJobVariables(toJob.ScriptingService.BindVariable, toJob);
                succeed = true;
            }
            finally
            {
                if (succeed)
                {
                    undoService.EndUndoTransaction();
                }
                else
                {
                    undoService.CancelUndoTransaction();
                }
            }
        }

        /// <summary>
        /// Throws before any change if an activity name exists in both jobs.
        /// </summary>
        private static void CopyJobContent(Job fromJob, Job toJob)
        {
            // Filter out activities that have the same name with activties of current job.
            IList<string> toActivitiesNames = toJob.GetAllActivityProperties(a => a.Name);
            IList<string> fromActivityNames = fromJob.GetAllActivityProperties(a => a.Name);

            // SkipWhile drops only the leading names that are empty or equal to the source job's
            // name, e.g. ["Job1","A",""] becomes ["A",""].
            var sameActivities = toActivitiesNames.Intersect(fromActivityNames.SkipWhile(name => String.IsNullOrEmpty(name) || name.Equals(fromJob.Name))).ToList();
            if (sameActivities.Any())
            {
                // There are activities with same name that would confuse the user, so we leave it to users.
                throw new InvalidOperationException(string.Format("Import job failed because the following activities already exist in current job:\r\n{0}.", string.Join(", ", sameActivities)));
            }

            // Undo is suspended on the source job so removing its activities is not recorded.
            using (fromJob.SuspendUndo())
            {
                toJob.BeginInit();

                // Always takes index 0 and removes it, so the loop ends when the source job is
                // empty and activities keep their order.
                while (fromJob.Activities.Count > 0)
                {
                    var activity = fromJob.Activities[0];

                    // To avoid having activities from different jobs with the same id.
                    activity.ResetUid();

                    fromJob.Activities.RemoveAt(0);

                    toJob.AddChild(activity, false);
                }

                toJob.EndInit();
            }

        }

        /// <summary>
        /// Attachments are appended to the target's list without checking for duplicates.
        /// </summary>
        private static void CopyJobProperty(Job fromJob, Job toJob)
        {
            var properties = ((object)fromJob).GetType().GetProperties()
                .Where(x => CopiedPropertyName.Contains(x.Name));
            foreach (var info in properties)
            {
                var value = info.GetValue(fromJob, null);
                ((object) toJob).GetType().GetProperty(info.Name).SetValue(toJob, value, null);
            }

            foreach (var s in fromJob.Attachments)
            {
                toJob.Attachments.Add(s);
            }
        }

        /// <summary>
        /// Resolves entryName against folder and checks that the result stays under it, e.g. folder
        /// "C:\Tmp\x" with entry "..\a.txt" gives "C:\Tmp\a.txt", so false. The trailing separator
        /// stops "C:\Tmp\x2\..." from matching "C:\Tmp\x". An empty folder means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string entryName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var target = Path.GetFullPath(Path.Combine(basePath, entryName));
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private static string FlattenPath(string workspace, string directory)
        {
            // Case-sensitive replace of every occurrence; a directory not containing the workspace
            // is returned unchanged.
            string result = directory.Replace(workspace, string.Empty);
            return result;
        }

        private static string RemoveNameAndWorkspaceCommand(string script)
        {
            // Splits on CR and LF separately with empty entries removed, so blank lines are
            // dropped. Lines whose trimmed text begins with "this.Name" or "this.Workspace" are
            // removed, and the rest are rejoined with CRLF.
            var lines = script.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                .Where(x =>
                       x.TrimStart(new char[0]).StartsWith("this.Name") == false
                       &&
                       x.TrimStart(new char[0]).StartsWith("this.Workspace") == false);

            return string.Join("\r\n", lines);
        }

        /// <summary>
        /// Depth-first walk that binds each activity under its Name, starting with the given one
        /// and recursing into composite children.
        /// </summary>
        private static void BindJobVariables(Action<string, object> variableBinder, Activity activity)
        {
            variableBinder(activity.Name, activity);

            var compositeActivity = activity as CompositeActivity;
            if (compositeActivity == null)
                return;

            foreach (var subActivity in compositeActivity.Activities)
            {
                BindJobVariables(variableBinder, subActivity);
            }
        }
    }
}
