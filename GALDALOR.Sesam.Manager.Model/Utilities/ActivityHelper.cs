using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.Utilities;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    /// <summary>
    /// Static helpers that walk an activity tree, rewrite its path properties and validate activity
    /// names.
    /// </summary>
    public class ActivityHelper
    {
        /// <summary>
        /// Make all the paths in the activity absolute.
        /// </summary>
        /// <param name="activity"></param>
        /// <remarks>
        /// This method is useful when you create an activity based on another activity.
        /// Use this method when the activity is about to add to an job.
        /// </remarks>
        public static void UseAbsolutePath(Activity activity)
        {
            // Update this property of the job first, after that, all the other relative path become absolute path.
            UpdateWorkspacePath(activity);

            // Update the other path properties to absolute path.
            UpdateAllPath(activity);
        }

        /// <summary>
        /// To convert the relative path to absolute path.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="relative"></param>
        /// <returns></returns>
        private static string GenerateAbsolutePath(string root, string relative)
        {
            // Check if it is already an absolute path.
            if (Path.IsPathRooted(relative))
            {
                // Rooted paths are returned as given, without normalising.
                return relative;
            }

            // Convert a relative path to an absolute path and remove all the invalid characters.
            return new FileInfo(Path.Combine(root, relative)).FullName;

        }

        /// <summary>
        /// These names are looked up by reflection on each activity, so a renamed property silently
        /// drops out of conversion.
        /// </summary>
        private static readonly string[] PropertyList = 
        {
            "CmdInputFile",
            "PreviousCmdInputFile",
            "PreExecuteScript",
            "PostExecuteScript",
            "PrimaryFile",
            "ResultsFile",
            "InputFilePath",
            "OutputFilePath",
            "LoadFilePath",
            "GlobalModelPath",
            "SubModelPath",
            "ImportFile",
            "InputFileLocation",
            "Attachments",
            "ProgramName",
        };

        private const string WorkspaceName = "Workspace";
        
        /// <summary>
        /// Update the workspace path of the activity and all its child activities.
        /// </summary>
        /// <param name="activity"></param>
        private static void UpdateWorkspacePath(Activity activity)
        {
            // With no job the root is empty, and relative paths then resolve against the process's
            // current directory.
            string rootFolder = GetRootPath(activity);

            // The job's own Workspace is the root that every other path resolves against, so it is
            // never rewritten here.
            if (!(activity is Job))
            {
                // To convert relative path into absolute path.
                ConvertPath(activity, WorkspaceName, rootFolder);
            }

            CompositeActivity composite = activity as CompositeActivity;
            if (composite != null)
            {
                foreach (var childActivity in composite.Activities)
                {
                    UpdateWorkspacePath(childActivity);
                }
            }
        }

        /// <summary>
        /// Update all the file path. Make all path absolute.
        /// </summary>
        /// <param name="activity"></param>
        private static void UpdateAllPath(Activity activity)
        {
            // Only this block needs the null guard, because the cast below yields null for a null
            // activity.
            if (activity != null)
            {
                // Job disable the AssumeRelativePaths so we shouldn't use Workspace before updating the path.
                Job job = activity.FindJob();
                string rootFolder = GetRootPath(activity);

                // Suppress notifying the property change temporarily.
                if (job != null)
                {
                    job.BeginInit();
                }
                foreach (string propertyName in PropertyList)
                {
                    ConvertPath(activity, propertyName, rootFolder);
                }
                // Resume notifying behaviour.
                if (job != null)
                {
                    job.EndInit();
                }
            }

            CompositeActivity composite = activity as CompositeActivity;
            if (composite != null)
            {
                foreach (var childActivity in composite.Activities)
                {
                    UpdateAllPath(childActivity);
                }
            }
        }

        public static string GetRootPath(Activity activity)
        {
            Job job = activity.FindJob();
            if (job == null)
            {
                return string.Empty;
            }

            return IOHelper.AppendBackslash(job.Workspace);
        }

        private static void ConvertPath(Activity activity, string propertyName, string rootFolder)
        {
            // Properties that the concrete activity type lacks are skipped, so one list serves
            // every kind of activity.
            var propInfo = activity.GetType().GetProperty(propertyName);
            if (propInfo != null)
            {
                // A new collection replaces the old one through the setter instead of the entries
                // being changed in place.
                if (propInfo.PropertyType == typeof(StringCollection))
                {
                    var stringCollection = (StringCollection)propInfo.GetValue(activity, null);

                    var newStringCollection = new StringCollection();
                    foreach (string str in stringCollection)
                    {
                        newStringCollection.Add(GenerateAbsolutePath(rootFolder, str));
                    }

                    activity.BeginInit();
                    propInfo.SetValue(activity, newStringCollection, null);
                    activity.EndInit();
                }
                else
                {
                    // Non-string properties yield null here and are left alone, as are blank
                    // strings.
                    var value = propInfo.GetValue(activity, null) as string;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        var newString = GenerateAbsolutePath(rootFolder, value);

                        // To set the newString to JS, Can't update the working directory while executing.
                        activity.BeginInit();
                        propInfo.SetValue(activity, newString, null);
                        activity.EndInit();
                    }
                }
            }
        }

        /// <summary>
        /// It will change the absolute path based on the actual working directory.
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string RelevantPathChange(Activity activity, string path)
        {
            var job = activity.GetRelationalParent<Job>();

            if (job != null)
            {
                // Make a copy before accessing it.
                var oldWorkspace = job.PreviousWorkspace;

                // The path is returned unchanged when there is no job, no previous workspace, or
                // it already lies under the current workspace (case-insensitive).
                if (job.Workspace != null && !string.IsNullOrWhiteSpace(oldWorkspace) && path != null && !path.StartsWith(job.Workspace, StringComparison.OrdinalIgnoreCase))
                {
                    // Unlike the test above, this prefix test is case-sensitive.
                    if (!string.IsNullOrWhiteSpace(path) && path.StartsWith(oldWorkspace))
                    {
                        // With old C:\old\, new C:\new and path C:\old\run\a.lis, the remainder
                        // run\a.lis gives C:\new\run\a.lis.
                        var pathWithoutWorkspace = path.Substring(oldWorkspace.Length);
                        var newPath = Path.Combine(job.Workspace, pathWithoutWorkspace);

                        // Also make sure the directory exists.
                        IOHelper.EnsureFolderExists(newPath);

                        return newPath;
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// Validate the name string value.
        /// </summary>
        /// <returns></returns>
        public static bool IsValidName(string name, IList<string> errMsgList = null)
        {
            // Every check runs, so one name can add several messages, and a caller's list is
            // appended to, not cleared.
            if (errMsgList == null)
            {
                errMsgList = new List<string>();
            }

            // Check it's empty or not
            if (string.IsNullOrWhiteSpace(name))
            {
                errMsgList.Add("The name cannot be empty.");
            }
            else
            {
                // Check whether it's a keyword or not
                if (ReservedKeyWords.Contains(name))
                {
                    errMsgList.Add("'" + name + "' is a reserved keyword.");
                }

                // Check whether it's a valid name
                Regex reg = new Regex("^[a-zA-Z_][a-zA-Z0-9_]*$");
                if (!reg.IsMatch(name))
                {
                    errMsgList.Add("The name cannot contain invalid characters.\r\nIt should only contain alphanumeric and start with letter or underscore.");
                }

                // A name of exactly 32 characters is accepted.
                if (name.Length > 32)
                {
                    errMsgList.Add("The name should be less than 32 characters.");
                }
            }

            return errMsgList.Count == 0;
        }

        /// <summary>
        /// Iterate sub-node recursively to perform action on type of node
        /// </summary>
        /// <typeparam name="TActivity"></typeparam>
        /// <param name="node"></param>
        /// <param name="action"></param>
        public static void ApplyActionOn<TActivity>(Activity node, Action<TActivity> action) where TActivity : Activity
        {
            // The node is handled before its children, and a composite of type TActivity is acted
            // on too.
            var activity = node as TActivity;
            if (activity != null)
            {
                action.Invoke(activity);
            }

            var composite = node as CompositeActivity;
            if (composite == null)
            {
                return;
            }
            foreach (var childActivity in composite.Activities)
            {
                ApplyActionOn<TActivity>(childActivity, action);
            }
        }

        /// <summary>
        /// Check if the sub-node can match the predicate
        /// </summary>
        /// <param name="node"></param>
        /// <param name="checkCondition"></param>
        /// <returns></returns>
        public static bool CanApplyActionOn(Activity node, Func<SesamActivity, bool> checkCondition)
        {
            // A non-composite node returns false even when it would satisfy the predicate itself.
            if (!(node is CompositeActivity))
            {
                return false;
            }

            IList<bool> canApply;
            canApply = node.GetAllActivityProperties(activity =>
                {
                    var sesamActivity = activity as SesamActivity;
                    return sesamActivity != null && checkCondition(sesamActivity);
                });

            // Returns false when no result is produced or none is true.
            return canApply.Any(x => x);
        }

        public static string BuildLicenses(StringCollection licenses)
        {
            if (licenses == null)
            {
                return string.Empty;
            }
            StringBuilder licenseList = new StringBuilder();
            // Entries are joined by commas without spaces, so A, B, C gives A,B,C; an empty
            // collection gives an empty string.
            for (int i = 0; i < licenses.Count; i++)
            {
                licenseList.Append(licenses[i]);
                if (i < licenses.Count - 1)
                {
                    licenseList.Append(",");
                }
            }
            return licenseList.ToString();
        }

        /// <summary>
        /// ReversedKeyWord, used to check the new created activity name.
        /// </summary>
        private static readonly ISet<string> ReservedKeyWords = new HashSet<string>
        {
            "Job", "GeniEActivity", "CompositeActivity", "SesamActivity",
            "int","string","double","float","var", "bool",
        };

    }

}
