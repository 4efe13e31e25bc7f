/*
 * Static helpers that read and rewrite job workflow XML files and the recent-jobs file, using the
 * ObservableModel XML namespace for workflow content. Job discovery walks folders for a matching
 * .smproj and .xml pair. It first realigns each file's stored workspace with its real folder, then
 * reads a JobItem summary. ChangePathsToRelative does the reverse for saved files, stripping the
 * workspace prefix from their text. The recent-jobs file is either created with a Version tag,
 * default options and an empty Jobs list, or upgraded in place when it has no Version tag. Several
 * helpers catch and log errors instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GALDALOR.Sesam.Manager.Common;
using log4net;

namespace GALDALOR.Sesam.Manager.Model
{
    public static class DataAccessUtility
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Written into the recent-jobs file as "6.2" by CreateDefaultRecentJobsFile and
        /// UpgradeFrom6To61.
        /// </summary>
        public const int CurrentMajorVersion = 6;
        public const int CurrentMinorVersion = 2;

        /// <summary>
        /// Returns true only when the file exists, loads as XML, has a root Job element with a
        /// UniqueID child, and that value parses as a Guid. Any exception while loading is
        /// swallowed and reported as false with Guid.Empty.
        /// </summary>
        public static bool TryGetJobUidFromWorkflowFile(string workflowFile, out Guid uniqueId)
        {
            if (File.Exists(workflowFile))
            {
                try
                {
                    var document = XDocument.Load(workflowFile);
                    XNamespace xn = @"http://www.galdalor.com/2010/ObservableModel";
                    var jobNode = document.Element(xn + "Job");
                    if (jobNode != null)
                    {
                        var uniqueIdNode = jobNode.Element(xn + "UniqueID");
                        if (uniqueIdNode != null)
                        {
                            // On a failed parse Guid.TryParse sets uniqueId to Guid.Empty and
                            // returns false.
                            return Guid.TryParse(uniqueIdNode.Value, out uniqueId);
                        }
                    }
                }
                catch
                {}
            }

            uniqueId = Guid.Empty;
            return false;
        }

        /// <summary>
        /// Callers can rely on the file existing afterwards. An existing file goes through the
        /// version upgrade check; a missing one is created with defaults.
        /// </summary>
        public static void EnsureRecentJobsFile(string recentJobsFile)
        {
            if (File.Exists(recentJobsFile))
            {
                UpgradeRecentJobsFile(recentJobsFile);
            }
            else
            {
                CreateDefaultRecentJobsFile(recentJobsFile);
            }
        }

        /// <summary>
        /// Rewrites a saved workflow file so the workspace folder prefix is removed from its text.
        /// The Workspace element and every GeneralActivity's CommandLineArguments are put back to
        /// their values before the strip. Example: with workspace C:\Jobs\A, "C:\Jobs\A\input.dat"
        /// becomes "input.dat". Errors are logged and the file may be left partly rewritten.
        /// </summary>
        public static void ChangePathsToRelative(string workflowFile)
        {
            string workspace = string.Empty;
            try
            {
                // Maps each GeneralActivity Name to its CommandLineArguments as read before the
                // rewrite. A repeated name makes Add throw, which ends in the catch below.
                var paths = new Dictionary<string, string>();
                var document = XDocument.Load(workflowFile);
                if (document.Root != null)
                {
                    var nodeWorkspace = document.Root.Element(XName.Get("Workspace", "http://www.galdalor.com/2010/ObservableModel"));
                    // The trailing backslash keeps the replacement from matching a longer sibling
                    // folder name such as C:\Jobs\AB.
                    if (nodeWorkspace != null) workspace = nodeWorkspace.Value.AppendBackslash();

                    var nodes = document.Root.Descendants(XName.Get("GeneralActivity", "http://www.galdalor.com/2010/ObservableModel"));
                    foreach (var node in nodes)
                    {
                        string name = (string)node.Element(XName.Get("Name", "http://www.galdalor.com/2010/ObservableModel"));
                        string arg = (string)node.Element(XName.Get("CommandLineArguments", "http://www.galdalor.com/2010/ObservableModel"));
                        paths.Add(name, arg);
                    }
                }

                // Without a Workspace value there is no prefix to strip and the file is left
                // alone.
                if (!string.IsNullOrWhiteSpace(workspace))
                {
                    string text = File.ReadAllText(workflowFile);
                    // A plain text replace over the whole file, ignoring case. It touches every
                    // occurrence, including the Workspace element and arguments, which is why both
                    // are restored after reloading.
                    File.WriteAllText(workflowFile, text.Replace(workspace, string.Empty, StringComparison.OrdinalIgnoreCase));

                    var xdoc = XDocument.Load(workflowFile);
                    if (xdoc.Root != null)
                    {
                        var workspaceNode = xdoc.Root.Element(XName.Get("Workspace", "http://www.galdalor.com/2010/ObservableModel"));
                        if (workspaceNode != null)
                        {
                            // Puts the workspace back as the full folder path with its trailing
                            // backslash.
                            workspaceNode.Value = workspace;
                        }
                        if (paths.Any())
                        {
                            var nodes = xdoc.Root.Descendants(XName.Get("GeneralActivity", "http://www.galdalor.com/2010/ObservableModel"));
                            foreach (var node in nodes)
                            {
                                string name = (string)node.Element(XName.Get("Name", "http://www.galdalor.com/2010/ObservableModel"));
                                var elt = node.Element(XName.Get("CommandLineArguments", "http://www.galdalor.com/2010/ObservableModel"));
                                // Restores the argument collected for this activity name. The
                                // dictionary lookup throws if a name was not collected.
                                if (elt != null) elt.Value = paths[name];
                            }
                        }

                        xdoc.Save(workflowFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Could not change the paths in workflow file to relative paths.", ex);
            }
        }

        /// <summary>
        /// Returns one JobItem per distinct Uid found. For a folder to count, it must hold
        /// &lt;name&gt;.smproj and &lt;name&gt;.xml named after the folder itself. A folder whose
        /// job fails to load is logged and skipped. A missing root folder yields an empty list; a
        /// blank rootDir throws.
        /// </summary>
        public static IEnumerable<JobItem> LoadJobItems(string rootDir, bool searchOnlyFirstLevelDirectories)
        {
            if (string.IsNullOrWhiteSpace(rootDir)) throw new ArgumentException("root");

            List<JobItem> jobs = new List<JobItem>();
            IDictionary<Guid, JobItem> guidJobMaps = new Dictionary<Guid, JobItem>();
            var current = new DirectoryInfo(rootDir);
            if (current.Exists)
            {
                var directories = current.SafelyEnumerateDirectories("*",
                    searchOnlyFirstLevelDirectories ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);
                foreach (var dir in directories)
                {
                    string smprojFile = Path.Combine(dir.FullName, dir.Name + ".smproj");
                    string workflowFile = Path.Combine(dir.FullName, dir.Name + ".xml");
                    if (File.Exists(smprojFile) && File.Exists(workflowFile))
                    {
                        // Realigns the stored workspace before reading, so the loaded JobItem
                        // carries the folder the file is actually in.
                        EnsureJobWorkspace(workflowFile);
                        try
                        {
                            var item = LoadJobItem(workflowFile);
                            // When two folders hold jobs with the same Uid, only the first one
                            // enumerated is kept.
                            if (item != null && !guidJobMaps.ContainsKey(item.Uid))
                            {
                                guidJobMaps.Add(item.Uid, item);
                                jobs.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Load job item failed.", ex);
                        }
                    }
                }
            }

            return jobs;
        }

        /// <summary>
        /// When a job folder has been moved or copied, the file still names the old folder. Every
        /// occurrence of the old workspace text is replaced with the real folder. Example:
        /// C:\Jobs\A\A.xml stored as D:\Old\A becomes C:\Jobs\A\ throughout. Equal paths, ignoring
        /// case, or an empty Workspace leave the file untouched.
        /// </summary>
        public static void EnsureJobWorkspace(string workflowFile)
        {
            string actualWorkspace = Path.GetDirectoryName(workflowFile).AppendBackslash();
            string configuredWorkspace = string.Empty;
            try
            {
                var document = XDocument.Load(workflowFile);
                if (document.Root != null)
                {
                    var node = document.Root.Element(XName.Get("Workspace", "http://www.galdalor.com/2010/ObservableModel"));
                    if (node != null) configuredWorkspace = node.Value.AppendBackslash();
                }

                if (!string.IsNullOrWhiteSpace(configuredWorkspace) && string.Compare(actualWorkspace, configuredWorkspace, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    string text = File.ReadAllText(workflowFile);
                    File.WriteAllText(workflowFile, text.Replace(configuredWorkspace, actualWorkspace, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when changing job workspace to its actual workspace.", ex);
            }
        }

        /// <summary>
        /// Writes a fresh file whose root SesamManager holds a Version of "6.2", the default
        /// options' XML and an empty Jobs element. Any existing file at that path is overwritten.
        /// </summary>
        public static void CreateDefaultRecentJobsFile(string recentJobsFile)
        {
            var item = new XElement("SesamManager",
                new XElement("Version", CurrentMajorVersion + "." + CurrentMinorVersion),
                Options.Default.ToXml(),
                new XElement("Jobs"));
            item.Save(recentJobsFile);
        }

        /// <summary>
        /// The root element must be Job. A missing or malformed UniqueID or date makes a cast or
        /// DateTime.Parse throw, which is logged and turns into a null result.
        /// </summary>
        private static JobItem LoadJobItem(string workflowFile)
        {
            JobItem jobItem = null;
            try
            {
                var document = XDocument.Load(workflowFile);
                if (document.Root == null) return null;
                XNamespace ns = @"http://www.galdalor.com/2010/ObservableModel";
                var jobNode = document.Element(ns + "Job");
                if (jobNode == null) return null;
                Guid uid = (Guid)jobNode.Element(ns + "UniqueID");
                string name = (string)jobNode.Element(ns + "Name");
                // DateTime.Parse reads the text using the current culture.
                DateTime lastModifiedTime = DateTime.Parse((string)jobNode.Element(ns + "LastModifiedDate"));
                DateTime createdDate = DateTime.Parse((string)jobNode.Element(ns + "CreatedDate"));
                string createdBy = (string)jobNode.Element(ns + "CreatedBy");
                string desc = (string)jobNode.Element(ns + "Description");
                string workspace = (string)jobNode.Element(ns + "Workspace");
                jobItem = new JobItem(uid, name, workflowFile, workspace, lastModifiedTime, createdDate, createdBy, desc);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when loading jobs from '" + workflowFile + "'.", ex);
            }

            return jobItem;
        }

        /// <summary>
        /// Only files with a SesamManager root and no Version element are upgraded. A file that
        /// already has a Version is left as it is, whatever its number.
        /// </summary>
        private static void UpgradeRecentJobsFile(string recentJobsFile)
        {
            var document = XDocument.Load(recentJobsFile);
            var manager = document.Element("SesamManager");
            if (manager == null) return;

            // version tag
            var version = manager.Element("Version");
            if (version == null)
            {
                // version 6
                UpgradeFrom6To61(recentJobsFile, document);
            }
        }

        /// <summary>
        /// Adds the Version tag, the recent-jobs count and the default force, temperature and
        /// length units to GlobalSettings, then gives each listed job its UniqueID and an IsPinned
        /// of False. Jobs whose workflow file yields no UniqueID are dropped from the list.
        /// </summary>
        private static void UpgradeFrom6To61(string recentJobsFile, XDocument document)
        {
            var manager = document.Element("SesamManager");
            if (manager == null) return;

            try{
                // upgrade version info.
                manager.AddFirst(new XElement("Version", CurrentMajorVersion + "." + CurrentMinorVersion));

                // upgrade global options.
                var options = manager.Element("GlobalSettings");
                // A missing GlobalSettings or Jobs element throws. The finally block still saves
                // what was changed before the exception propagates.
                if (options == null) throw new Exception(string.Format("Cannot find '{0}' element in file {1}.", "GlobalSettings", recentJobsFile));
                options.Add(new XElement("ShowRecentJobsCount", OptionsService.DefaultRecentJobsCount));
                options.Add(new XElement("ForceUnit", Force.N));
                options.Add(new XElement("TemperatureUnit", Temperature.delC));
                options.Add(new XElement("LengthUnit", Length.m));

                // update recent jobs.
                var jobs = manager.Element("Jobs");
                if (jobs == null) throw new Exception(string.Format("Cannot find '{0}' element in file {1}.", "Jobs", recentJobsFile));
                // ToList takes a snapshot so removing a job node inside the loop does not disturb
                // the iteration.
                var jobNodes = jobs.Elements("Job").ToList();
                foreach (var jobNode in jobNodes)
                {
                    string workflowFile = (string)jobNode.Element("WorkflowFile");

                    Guid uid;
                    if (TryGetJobUidFromWorkflowFile(workflowFile, out uid))
                    {
                        jobNode.AddFirst(new XElement("UniqueID", uid));
                        jobNode.Add(new XElement("IsPinned", false.ToString()));
                    }
                    else
                    {
                        // Covers a missing WorkflowFile element, a workflow file that no longer
                        // exists, or one without a readable UniqueID.
                        jobNode.Remove();
                    }
                }
            }
            finally
            {
                // Saves even when an exception is thrown, so a partly upgraded document is written
                // before the exception continues.
                document.Save(recentJobsFile);
            }
        }
    }
}
