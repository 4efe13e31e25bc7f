/*
 * Models a document backed by a file that can be matched against a search keyword;
 * ApplicationDocument adds application details and also matches on the application name.
 */
using System;
using System.IO;

namespace GALDALOR.Sesam.Manager.Common
{
    public class UserDocument
    {
        public string FilePath { get; set; }

        public string FileName
        {
            get
            {
                return Path.GetFileName(FilePath);
            }
        }

        /// <summary>
        /// Case-insensitive substring test on the whole path, so folder names match too; a null
        /// FilePath or keyword throws.
        /// </summary>
        public virtual bool ContainsKeyWord(string keyWord)
        {
            return FilePath.IndexOf(keyWord, StringComparison.OrdinalIgnoreCase) != -1;            
        }
    }

    public class ApplicationDocument : UserDocument
    {
        public string ApplicationName { get; set; }

        public string Platform { get; set; }

        public string VersionNumber { get; set; }

        /// <summary>
        /// The path is checked first, and ApplicationName only when the path does not match;
        /// Platform and VersionNumber are never searched.
        /// </summary>
        public override bool ContainsKeyWord(string keyWord)
        {
            return base.ContainsKeyWord(keyWord) || ApplicationName.IndexOf(keyWord, StringComparison.OrdinalIgnoreCase) != -1;   
        }
    }

}
