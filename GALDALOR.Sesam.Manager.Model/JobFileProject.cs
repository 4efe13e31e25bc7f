/*
 * Keeps a job's file project, the list of job files and path-named file groups saved beside the
 * job as an .smproj XML file, in step with the job's activity tree. Assigning CurrentJob drives
 * everything: it loads any saved project from FileName, resets the generated job files, drops
 * groups whose activity path no longer resolves (DeleteNodes), then walks the activities to
 * rebuild the read-only Input and Output groups of each SesamActivity. Group paths are activity
 * names joined with backslashes. The clean and delete methods then trim files by extension or
 * read-only flag, and remove groups that end up empty or are logical.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    using GALDALOR.Sesam.Manager.Model.Activities;

    using File = System.IO.File;

    /// <summary>
    /// Files and FileGroups carry XmlElement without a wrapper, so each entry is written as a
    /// repeated SesamFile or SesamFileGroup element directly under Project.
    /// </summary>
    [XmlRoot("Project", IsNullable = false, Namespace = "http://schemas.example/schema/SesamManagerProfile")]
    public class JobFileProject
    {
        private const string FileExtensionFormat = "{0}.smproj";

        /// <summary>
        /// Backing field for CurrentJob. CurrentJob is XmlIgnore, so a deserialized instance has no
        /// job; only its lists are read.
        /// </summary>
        private Job _currentJob;

        /// <summary>
        /// Used by XmlSerializer; both lists stay null until the deserializer fills them.
        /// </summary>
        public JobFileProject()
        {
        }

        /// <summary>
        /// The lists must exist before CurrentJob is assigned, because its setter adds to Files
        /// when no saved project file exists.
        /// </summary>
        public JobFileProject(Job job)
        {
            this.FileGroups = new List<SesamFileGroup>();
            this.Files = new List<SesamFile>();
            this.CurrentJob = job;
        }

        /// <summary>
        /// Composite activities only add their name as a path segment and recurse; only
        /// SesamActivity leaves get groups, and other activity kinds are skipped. Example:
        /// composite "Analysis" holding "Wajac" yields "Analysis\Wajac\Output" and then
        /// "Analysis\Wajac\Input".
        /// </summary>
        public void SynchronizeSesamFileGroups(Activity activity, string parentGroupPath)
        {
            string currGroupPath = string.IsNullOrEmpty(parentGroupPath)
                                       ? activity.Name
                                       : parentGroupPath + @"\" + activity.Name;
            if (activity is CompositeActivity)
            {
                var compActivity = activity as CompositeActivity;
                foreach (var a in compActivity.Activities)
                {
                    this.SynchronizeSesamFileGroups(a, currGroupPath);
                }
            }
            else
            {
                var sesamActivity = activity as SesamActivity;
                if (sesamActivity != null)
                {
                    // Output is inserted before Input, and both go to index 0, so Input ends up
                    // first and the most recently visited activity sits at the head of FileGroups.
                    this.AddOutputFileGroups(sesamActivity, currGroupPath);
                    this.AddInputFileGroups(sesamActivity, currGroupPath);
                }
            }
        }

        /// <summary>
        /// Finds or creates the activity's "\Input" group, moves it to the front and refills it
        /// from the activity's input file paths, so stale entries from a loaded project do not
        /// survive.
        /// </summary>
        private void AddInputFileGroups(SesamActivity sesamActivity, string currGroupPath)
        {
            var inputFG = this.FindFileGroup(currGroupPath + @"\Input");
            if (inputFG == null)
            {
                inputFG = new SesamFileGroup(currGroupPath + @"\Input", sesamActivity.Workspace)
                              { IsReadOnly = true, IsLogical = true };
                this.FileGroups.Insert(0, inputFG);
            }
            else
            {
                this.FileGroups.Remove(inputFG);
                this.FileGroups.Insert(0, inputFG);
            }

            inputFG.DeleteFiles();
            foreach (string t in sesamActivity.GetInputSesamFiles())
            {
                var fileInfo = new FileInfo(t);
                // Each full path is split into file name and directory; a path with no parent
                // directory is skipped.
                if (fileInfo.Directory != null)
                {
                    inputFG.Add(new SesamFile(fileInfo.Name, fileInfo.DirectoryName)
                                    { Excludable = false, IsLogical = true, IsReadonly = true });
                }
            }
        }

        /// <summary>
        /// Same as AddInputFileGroups, except the files are listed only when the activity has
        /// Completed or Failed; in any other status the group is left empty.
        /// </summary>
        private void AddOutputFileGroups(SesamActivity sesamActivity, string currGroupPath)
        {
            var outputFG = this.FindFileGroup(currGroupPath + @"\Output");
            if (outputFG == null)
            {
                outputFG = new SesamFileGroup(currGroupPath + @"\Output", sesamActivity.Workspace)
                               { IsReadOnly = true, IsLogical = true };
                this.FileGroups.Insert(0, outputFG);
            }
            else
            {
                this.FileGroups.Remove(outputFG);
                this.FileGroups.Insert(0, outputFG);
            }

            outputFG.DeleteFiles();
            foreach (string t in sesamActivity.Status == RunningStatus.Completed
                                 || sesamActivity.Status == RunningStatus.Failed
                                     ? sesamActivity.GetOutputSesamFiles()
                                     : Enumerable.Empty<string>())
            {
                var fileInfo = new FileInfo(t);
                if (fileInfo.Directory != null)
                {
                    outputFG.Add(new SesamFile(fileInfo.Name, fileInfo.DirectoryName)
                                     { Excludable = false, IsLogical = true, IsReadonly = true });
                }
            }
        }

        /// <summary>
        /// Case-insensitive suffix test, so "model.LIS" matches ".lis"; an empty extension array
        /// matches nothing.
        /// </summary>
        public static bool Cleanable(string file, string[] extensions)
        {
            return extensions.Any(extension => file.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
        }

        [XmlAttribute("Name")]
        public string Name
        {
            get
            {
                return this.CurrentJob.Name;
            }
        }

        [XmlIgnore]
        public Job CurrentJob
        {
            get
            {
                return this._currentJob;
            }
            set
            {
                // Set before FileName is read below, since FileName is built from this job's
                // workspace and name.
                this._currentJob = value;

                if (File.Exists(this.FileName))
                {
                    // The saved file replaces both lists entirely; without a saved file the lists
                    // kept from the constructor are used.
                    JobFileProject tempFileProject = SesamFileProjectSerializer.Deserialize(this.FileName);
                    this.FileGroups = tempFileProject.FileGroups;
                    this.Files = tempFileProject.Files;
                }
                var watch = Stopwatch.StartNew();
                var excludableFiles = new List<SesamFile>();
                // Drops the non-excludable entries, the generated job files, so that the .js and
                // .xml entries added below are not duplicated on reload.
                excludableFiles.AddRange(this.Files.Where(sesamFile => !sesamFile.Excludable));
                foreach (SesamFile file in excludableFiles)
                {
                    this.Remove(file);
                }

                // The .js entry is always added; the .xml entry only when that file exists in the
                // workspace.
                this.Files.Add(new SesamFile(string.Format("{0}.js", this._currentJob.Name), this._currentJob.Workspace)
                                   { Excludable = false, IsReadonly = true });
                string xmlFile = string.Format("{0}.xml", this._currentJob.Name);
                if (File.Exists(Path.Combine(this._currentJob.Workspace, xmlFile)))
                {
                    this.Files.Add(new SesamFile(xmlFile, this._currentJob.Workspace)
                                       { Excludable = false, IsReadonly = true });
                }

                if (this.FileGroups != null && this.FileGroups.Count > 0)
                {
                    // Stale groups must go before the rebuild; the rebuild only updates groups for
                    // activities that still exist.
                    this.DeleteNodes(this._currentJob);
                }

                foreach (Activity activity in this._currentJob.Activities)
                {
                    this.SynchronizeSesamFileGroups(activity, string.Empty);
                }

                watch.Stop();
            }
        }

        /// <summary>
        /// Step function for Aggregate in DeleteNodes: returns the first direct child with exactly
        /// this name, or null. A null input is not a CompositeActivity, so one failed segment makes
        /// every later step return null.
        /// </summary>
        private Activity FindActivity(Activity activity, string name)
        {
            if (activity is CompositeActivity == false)
            {
                return null;
            }

            foreach (Activity nameActivity in ((CompositeActivity)activity).Activities.Where(nameActivity => nameActivity.Name == name))
            {
                return nameActivity;
            }

            return null;
        }

        /// <summary>
        /// Each distinct prefix before "\Input" is an activity path. Prefixes that still resolve
        /// from the job are kept; every group equal to or below an unresolved prefix is removed.
        /// </summary>
        private void DeleteNodes(Job job)
        {
            IList<string> groupsForRemove = new List<string>();
            foreach (var fileGroup in this.FileGroups)
            {
                if (fileGroup.Path.EndsWith(@"\Input"))
                {
                    var groupPath = fileGroup.Path.Substring(0, fileGroup.Path.IndexOf(@"\Input", StringComparison.Ordinal));
                    if (!groupsForRemove.Contains(groupPath))
                    {
                        groupsForRemove.Add(groupPath);
                    }
                }
            }

            for (int i = 0; i < groupsForRemove.Count(); i++)
            {
                string[] activitiesOfPath = groupsForRemove[i].Split('\\');
                // Example: "Analysis\Wajac" looks up "Analysis" among the job's activities, then
                // "Wajac" among that activity's children.
                Activity searchResult = activitiesOfPath.Aggregate<string, Activity>(job, this.FindActivity);
                if (searchResult != null)
                {
                    // The i-- keeps the loop index on the element that slides into the removed
                    // slot.
                    groupsForRemove.RemoveAt(i--);
                }
            }

            foreach (string t in groupsForRemove)
            {
                int i = 0;
                // The index advances only when nothing was removed, because a removal shifts the
                // next group into position i. The bound check in the condition covers an empty
                // list on the first pass. Example: stale "Old" removes "Old\Input" and
                // "Old\Sub\Output" but not "Older\Input".
                do
                {
                    if (i < this.FileGroups.Count && (this.FileGroups[i].Path == t || this.FileGroups[i].Path.StartsWith(t + @"\", StringComparison.Ordinal)))
                    {
                        this.FileGroups.Remove(this.FileGroups[i]);
                    }
                    else
                    {
                        i++;
                    }
                }
                while (i < this.FileGroups.Count());
            }
        }

        [XmlIgnore]
        public string FileName
        {
            get
            {
                // Gives <workspace>\<job name>.smproj; a null workspace yields a bare relative
                // file name.
                return Path.Combine(this.CurrentJob.Workspace ?? string.Empty, string.Format(FileExtensionFormat, this.CurrentJob.Name));
            }
        }

        public SesamFileGroup FindFileGroup(string path)
        {
            // Exact path match ignoring case. SingleOrDefault throws if two groups differ only by
            // case.
            return this.FileGroups.SingleOrDefault(fileGroup => fileGroup.Path.Equals(path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns groups strictly below the path, excluding the generated Input and Output leaf
        /// groups.
        /// </summary>
        public IEnumerable<SesamFileGroup> FindSubFileGroups(string path)
        {
            return this.FileGroups.Where(
                fg => !fg.Path.EndsWith(@"\Input", StringComparison.OrdinalIgnoreCase)
                      && !fg.Path.EndsWith(@"\Output", StringComparison.OrdinalIgnoreCase)
                      && fg.Path.StartsWith(path + @"\", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Read-only top-level files such as the .js and .xml entries stay. Only logical groups are
        /// emptied and removed; other groups keep their files.
        /// </summary>
        public void DeleteAllFilesOfJob()
        {
            this.Files.RemoveAll(file => !file.IsReadonly);

            this.DeleteGroups(this.FileGroups);
        }

        /// <summary>
        /// Read-only files are never removed, whatever their extension.
        /// </summary>
        public void CleanJob(string[] extensions)
        {
            if (this.Files != null)
            {
                this.Files.RemoveAll(file => Cleanable(file.Name, extensions) && !file.IsReadonly);
            }

            this.CleanGroups(this.FileGroups, extensions);
        }

        public void CleanFileGroup(string path, string[] extensions)
        {
            this.CleanGroups(this.GroupsOf(path), extensions);
        }

        public void DeleteFileGroup(string path)
        {
            this.DeleteGroups(this.GroupsOf(path));
        }

        /// <summary>
        /// Matches the path itself and everything below it, ignoring case. ToList copies the
        /// result, so removing from FileGroups later does not change the groups being processed.
        /// </summary>
        private List<SesamFileGroup> GroupsOf(string path)
        {
            return this.FileGroups.Where(fg => fg.Path.Equals(path, StringComparison.OrdinalIgnoreCase) || fg.Path.StartsWith(path + @"\", StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private void CleanGroups(List<SesamFileGroup> groups, string[] extensions)
        {
            groups.ForEach(g => g.CleanFiles(extensions));
            // Every empty group in the whole project is dropped here, not only the groups just
            // cleaned, so empty Output groups of unfinished activities go too.
            this.FileGroups.RemoveAll(g => g.Files.Count == 0);
        }

        /// <summary>
        /// Only logical groups are emptied and removed; non-logical groups in the list are left
        /// untouched.
        /// </summary>
        private void DeleteGroups(List<SesamFileGroup> groups)
        {
            groups.ForEach(g =>
                               {
                                   if (g.IsLogical)
                                   {
                                       g.DeleteFiles();
                                   }
                               });
            this.FileGroups.RemoveAll(g => g.IsLogical && groups.Contains(g));
        }

        [XmlElement("SesamFileGroup")]
        public List<SesamFileGroup> FileGroups { get; set; }

        [XmlElement("SesamFile")]
        public List<SesamFile> Files { get; set; }

        public void Add(SesamFileGroup fileGroup)
        {
            // Duplicate check uses SesamFileGroup.Equals, an exact case-sensitive path comparison.
            if (!this.FileGroups.Contains(fileGroup))
            {
                this.FileGroups.Add(fileGroup);
            }
        }

        public void Add(SesamFile sesamFile)
        {
            // Duplicate check uses SesamFile.Equals: the combined folder and name, ignoring case.
            if (!this.Files.Contains(sesamFile))
            {
                this.Files.Add(sesamFile);
            }
        }

        public void AddFile(string fileName)
        {
            // With a null folder, the file's identity is its bare name.
            this.Add(new SesamFile(fileName, null));
        }

        public void AddGroup(string groupPath, string folder = null)
        {
            this.Add(new SesamFileGroup(groupPath, folder));
        }

        public void Remove(SesamFileGroup sesamFileGroup)
        {
            this.FileGroups.Remove(sesamFileGroup);
        }

        public void RemoveGroup(string groupPath)
        {
            // The probe group matches by Path alone, so its folder does not matter.
            this.Remove(new SesamFileGroup(groupPath, null));
        }

        public void RemoveFile(string fileName)
        {
            // The probe has no folder, so it only removes an entry whose combined folder and name
            // equal fileName, such as one added through AddFile.
            this.Remove(new SesamFile(fileName, null));
        }

        public void Remove(SesamFile sesamFile)
        {
            this.Files.Remove(sesamFile);
        }
    }
}
