/*
 * Builds the default Patran pre-processor command text for an activity from its workspace, its
 * name and the folder of the default PatranPre application, resolved once by the static
 * constructor.
 */
using System;
using System.IO;

using GALDALOR.ApplicationVersionManager.Core;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    public class PatranPreHelper
    {
        static PatranPreHelper()
        {
            ISesamApplicationService appService = ServiceContainer.Current.Resolve<ISesamApplicationService>();
            PatranApplication = appService.GetDefaultApplication(SesamApplication.PatranPre.ToString());
        }

        private static readonly Application PatranApplication;

        /// <summary>
        /// {0} is the workspace with a trailing backslash, {1} the activity name and {2} the
        /// template folder; the database file is {0}{1} and the current directory is set to {0}.
        /// </summary>
        private const string DefaultInputFileFormat =
            "uil_file_new.go( \"{2}/sesam_template.db\",  \"{0}{1}\")\r\nset_current_dir(\"{0}\")";

        public static string GetDefaultCmdInputFileContent(Activities.PatranPreActivity activity)
        {
            var patranDirInfo = new DirectoryInfo(PatranApplication.InstallDir);

            DirectoryInfo parentInfo = patranDirInfo.Parent;

            string workspace = IOHelper.AppendBackslash(activity.Workspace);

            string name = activity.Name;

            // The template folder is the parent of InstallDir, or InstallDir itself when it has no
            // parent.
            if (parentInfo != null)
            {
                return String.Format(DefaultInputFileFormat, workspace, name, parentInfo.FullName);
            }

            return String.Format(DefaultInputFileFormat, workspace, name, PatranApplication.InstallDir);
        }
    }
}
