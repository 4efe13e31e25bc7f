/*
 * Coordinates a job's lifecycle. A job is created from a workflow-file path or from a bare name
 * under the configured root workspace, opened and closed through the job view manager, and saved
 * through the data context. The opened-job list and the current job and activity change only
 * through the document and selection messages subscribed in the constructor. Jobs that are created
 * but not yet saved are kept apart so their names count as taken. Per-job workspace histories let
 * save and unsave delete folders that were left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.UndoRedo;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Utilities;
using log4net;

namespace GALDALOR.Sesam.Manager.Model
{
    public class JobManager : IJobManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A new Guid is generated each time the type is initialized, so its value differs from one
        /// process to the next.
        /// </summary>
        public static readonly Guid GlobalId = Guid.NewGuid();

        /// <summary>
        /// Keyed by job Uid. Entries are added and removed only by the document opened and closed
        /// handlers, not by OpenJob or CloseJob.
        /// </summary>
        private readonly IDictionary<Guid, Job> _openedJobs = new Dictionary<Guid, Job>();
        /// <summary>
        /// Holds jobs from CreateJob that have not been saved. SaveJob and unsave cleanup remove
        /// them, and IsJobNameExists treats their names as taken.
        /// </summary>
        private readonly IDictionary<Guid, Job> _newJobs = new Dictionary<Guid, Job>();
        private Job _currentJob;
        private Activity _currentActivity;

        private readonly IJobViewManager _jobViewManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDataContext _dataContext;
        private readonly IOptionsService _optionsService;
        /// <summary>
        /// Workspace history per job Uid. It is created on the first trace or copy and removed once
        /// save or unsave cleanup has used it.
        /// </summary>
        private readonly Dictionary<Guid, JobWorkspaceChangeHistory> _workspaceTracer = new Dictionary<Guid, JobWorkspaceChangeHistory>();

        public JobManager(IJobViewManager jobViewManager, IEventAggregator eventAggregator, IDataContext dataContext, IOptionsService optionsService)
        {
            _jobViewManager = jobViewManager;
            _eventAggregator = eventAggregator;
            _dataContext = dataContext;
            _optionsService = optionsService;
            // Without an aggregator no handlers are subscribed, so the opened-job list and the
            // current job and activity never change through messages.
            if (_eventAggregator != null)
            {
                _eventAggregator.Subscribe<Presentation.Core.DocumentOpenedMessage>(HandleDocumentOpened);
                _eventAggregator.Subscribe<Presentation.Core.DocumentClosedMessage>(HandleDocumentClosed);
                _eventAggregator.Subscribe<Presentation.Core.ActiveDocumentChangedMessage>(HandleActiveDocumentChanged);
                _eventAggregator.Subscribe<SelectedActivityChangedMessage>(HandleSelectedActivityChanged);
            }
        }

        public Job CurrentJob
        {
            get
            {
                return _currentJob;
            }

            set
            {
                // Equals(object, object) handles null on either side. The message is published
                // only on a real change and carries both the old and the new job.
                if (Equals(_currentJob, value)) return;
                Job old = _currentJob;
                _currentJob = value;
                _eventAggregator.Publish(new CurrentJobChangedMessage(old, _currentJob));
            }
        }

        public Activity CurrentActivity
        {
            get
            {
                return _currentActivity;
            }

            set
            {
                // Activities are compared by reference, so only a different instance triggers the
                // message.
                if (ReferenceEquals(_currentActivity, value)) return;
                _currentActivity = value;
                _eventAggregator.Publish(new CurrentActivityChangedMessage(_currentActivity));                
            }
        }

        public IEnumerable<Job> OpenedJobs
        {
            get { return _openedJobs.Values; }
        }

        public Job CreateJob()
        {
            // Picks the next free JobN folder under the root workspace, for example Job3 when Job1
            // and Job2 exist.
            var workflowFile = GetNewWorkflowFile();
            return CreateJob(workflowFile);
        }

        public Job CreateJob(string workflowFile)
        {
            if (string.IsNullOrWhiteSpace(workflowFile))
            {
                throw new ArgumentException("workflowFile");
            }
            #region create and validate job name

            // For example, D:\root\Pile\Pile.xml yields name Pile and workspace D:\root\Pile,
            // whose parent D:\root is the root checked below.
            var jobNameAndWorkspace = GetJobNameAndWorkspace(workflowFile);
            var jobName = jobNameAndWorkspace.Item1;
            var jobWorkspace = jobNameAndWorkspace.Item2;

            var errors = new List<string>();
            if (!ActivityHelper.IsValidName(jobName, errors))
            {
                throw new Exception(string.Join(Environment.NewLine, errors));
            }

            // The root folder is created if it is missing before the name check; an IOException
            // here is reported as an invalid workspace.
            CheckRootWorkSpace(Directory.GetParent(jobWorkspace).FullName);
            // Guid.Empty excludes no job, so any unsaved job or existing workflow file with this
            // name and path counts as a clash.
            if (IsJobNameExists(jobName, Guid.Empty, Directory.GetParent(jobWorkspace).FullName))
            {
                throw new Exception("A job with the same name already exists. Please choose another name.");
            }

            #endregion

            // The job starts dirty so that the first SaveJob call does not return early.
            var job = new Job { IsDirty = true, CreatedDate = DateTime.Now, CreatedBy = Environment.UserName };
            // The scripting service is set up first because the job is bound into it under its
            // name before EndInit.
            job.InitializeScriptingService();
            job.BeginInit();
            job.Name = jobName;
            job.ScriptingService.BindVariable(jobName, job);
            job.ChangeWorkspace(jobWorkspace, false);
            if (!string.IsNullOrWhiteSpace(job.Repository))
            {
                IOHelper.EnsureFolderExists(job.Repository);
            }
            job.Validate();
            job.EndInit();

            job.IsWorkspaceEnabled = true;
            // Initialize job.js
            InitJobScriptLogger(job);
            
            // Once the job is shown it is recorded as unsaved until SaveJob or UnsaveJob removes
            // it.
            _jobViewManager.OpenJob(job);
            _newJobs.Add(job.Uid, job);

            return job;
        }

        /// <summary>
        /// Accepts two input forms. A rooted path ending in .xml, in any letter case, gives the
        /// file name without extension and that file's folder. Text with no separator is used as
        /// the name of a folder under RootWorkspace, so Pile gives (Pile, root\Pile). Relative
        /// paths and paths without .xml throw InvalidOperationException. The options service is
        /// resolved from the container because the method is static.
        /// </summary>
        public static Tuple<string, string> GetJobNameAndWorkspace(string workflowFile)
        {
            string jobName;
            string jobWorkspace;

            if (workflowFile.Contains(Path.DirectorySeparatorChar) ||
                workflowFile.Contains(Path.AltDirectorySeparatorChar))
            {
                if (!Path.IsPathRooted(workflowFile))
                {
                    throw new InvalidOperationException("Create job with relative path is not supported.");
                }

                if (!workflowFile.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("Must specify the job name with extension of '.xml'.");
                }

                jobName = Path.GetFileNameWithoutExtension(workflowFile);
                jobWorkspace = Path.GetDirectoryName(workflowFile);
            }
            else
            {
                // use default root folder in options
                var rootFolder = ServiceContainer.Current.Resolve<IOptionsService>().Retrieve().RootWorkspace;
                jobName = workflowFile;
                jobWorkspace = Path.Combine(rootFolder, jobName);
            }

            return new Tuple<string, string>(jobName, jobWorkspace);
        }

        public Job CreateJob(SesamApplication sesamApplication, string workflowFile = null)
        {
            // A blank workflowFile uses the next free JobN name. The job is created, shown and
            // recorded as new before the activity is added.
            var job = string.IsNullOrWhiteSpace(workflowFile) ? CreateJob() : CreateJob(workflowFile);
            Activity activity = null;

            var factory = ServiceContainer.Current.Resolve<IObjectFactory>(job.Uid);
            // Creating the activity and calling AddChild form one undo step named Add activity;
            // Complete is called before the scope is disposed.
            using (var ts = job.BeginUndoScope(null, "Add activity"))
            {
                switch (sesamApplication)
                {
                    case SesamApplication.GeniE:
                        activity = factory.CreateObject<GeniEActivity>("GeniEActivity1");
                        break;

                    case SesamApplication.HydroD:
                        activity = factory.CreateObject<HydroDActivity>("HydroDActivity1");
                        break;

                    case SesamApplication.DeepC:
                        activity = factory.CreateObject<DeepCActivity>("DeepCActivity1");
                        break;
                }
                job.AddChild(activity, true);
                ts.Complete();
            }

            return job;
        }

        public Job OpenJob(string workflowFile)
        {
            Guid jobUid;
            // A bare name becomes root\name\name.xml. The Uid is read from that file, and a file
            // whose Uid cannot be read is reported as a missing job.
            var newWorkflowFile = ConvertNameToWorkflowFile(workflowFile);
            if (!DataAccessUtility.TryGetJobUidFromWorkflowFile(newWorkflowFile, out jobUid))
            {
                throw new InvalidOperationException(string.Format("Cannot find the job '{0}'.", workflowFile));
            }

            // An already opened job is reused only if both its Uid and its path match, with the
            // path compared ignoring case; otherwise the data context loads the job from the file.
            var job = OpenedJobs.FirstOrDefault(x => x.Uid == jobUid && String.Compare(x.WorkflowFile, newWorkflowFile, StringComparison.OrdinalIgnoreCase) == 0) ??
                      _dataContext.OpenJob(newWorkflowFile, true);
            if (job != null && !string.IsNullOrWhiteSpace(job.Repository))
            {
                IOHelper.EnsureFolderExists(job.Repository);
            }

            if (job != null) _jobViewManager.OpenJob(job);
            return job;
        }

        public void CloseJob(Guid uid)
        {
            // Only forwards to the view manager; the opened-job list changes only when a
            // document-closed message is handled.
            _jobViewManager.CloseJob(uid);
        }

        public void CloseJob(string workflowFile)
        {
            var newWorkflowFile = ConvertNameToWorkflowFile(workflowFile);
            // Matches by workflow path, ignoring case; an unknown name or path does nothing.
            var job = OpenedJobs.FirstOrDefault(x => x.WorkflowFile.Equals(newWorkflowFile, StringComparison.OrdinalIgnoreCase));
            if (job != null) _jobViewManager.CloseJob(job.Uid);
        }

        public void SaveJob(Job job)
        {
            // A clean job is neither written nor announced with JobSavedMessage.
            if (!job.IsDirty)
            {
                return;
            }

            // Removes empty folders left by earlier workspace changes before writing, keeping the
            // job's current workspaces.
            DeleteEmptyDirectoriesForSave(job);

            _dataContext.SaveJob(job);
            // ensure the job running folder
            IOHelper.EnsureFolderExists(job.Repository);
            job.IsDirty = false;

            // After the first save the job no longer counts as unsaved in name checks, and unsave
            // then keeps its original workspace.
            _newJobs.Remove(job.Uid);

            _eventAggregator.Publish(new JobSavedMessage(job));
        }

        public void UnsaveJob(Job job)
        {
            // Only cleans folders; neither the job's dirty flag nor its stored file is touched
            // here.
            DeleteEmptyDirectoriesForUnsave(job);
        }

        public bool IsJobNameExists(string newJobName, Guid uid, string rootWorkspace)
        {
            if (string.IsNullOrWhiteSpace(rootWorkspace))
            {
                throw new ArgumentException("rootWorkspace");
            }

            // For example, root D:\root and name Pile give D:\root\Pile\Pile.xml, the same layout
            // that ConvertNameToWorkflowFile builds.
            var newWorkflowFile = Path.Combine(rootWorkspace, newJobName, newJobName + ".xml");

            // The uid argument lets a job check its own name without clashing with itself.
            if (_newJobs
                .Values
                .Any(x => x.Name.Equals(newJobName, StringComparison.OrdinalIgnoreCase) &&
                          x.WorkflowFile.Equals(newWorkflowFile, StringComparison.OrdinalIgnoreCase) &&
                          x.Uid != uid))
            {
                return true;
            }

            // Otherwise the name is taken only if that file exists and holds another job's Uid.
            return WorkflowFileExists(newWorkflowFile, uid);
        }

        /// <summary>
        /// Scans the folders named Job* under the root and takes the smallest N that has no folder
        /// JobN, ignoring case. For example, Job1, job2 and Job4 give Job3, and a missing root
        /// gives Job1. The result is root\JobN\JobN.xml; no folder or file is created.
        /// </summary>
        public static string GetNewWorkflowFile()
        {            
            var rootFolder = ServiceContainer.Current.Resolve<IOptionsService>().Retrieve().RootWorkspace;
            var rootDirectory = new DirectoryInfo(rootFolder);
            var num = 1;
            if (rootDirectory.Exists)
            {
                // find all the job folders in the default path
                var folders = rootDirectory.EnumerateDirectories("Job*").Select(i => i.Name).ToList();
                // find the next folder name to be used
                while (folders.Contains("Job" + num, StringComparer.OrdinalIgnoreCase))
                {
                    num++;
                }
            }

            var workflowFile =
                Path.Combine(rootDirectory.FullName, "Job" + num, string.Format("Job{0}.xml", num));

            return workflowFile;
        }        

        /// <summary>
        /// Only IOException is turned into the invalid-workspace message; other failures, such as
        /// UnauthorizedAccessException, propagate unchanged.
        /// </summary>
        private void CheckRootWorkSpace(string rootWorkSpace)
        {
            try
            {
                if (!Directory.Exists(rootWorkSpace))
                {
                    Directory.CreateDirectory(rootWorkSpace);
                }
            }
            catch (IOException)
            {
                throw new Exception(String.Format("The workspace folder: \"{0}\" is invalid now,please reset it.", rootWorkSpace)); 
            }
        }

        /// <summary>
        /// Writes one header line to workspace\name.js and replaces any existing file. A missing
        /// workspace folder is logged instead of thrown; other I/O errors propagate.
        /// </summary>
        private static void InitJobScriptLogger(Job job)
        {
            const string loggerFormat = "// Sesam Manager V{0} started {1} by {2}.";
            var scriptFullName = Path.Combine(job.Workspace, job.Name + ".js");
            try
            {
                using (var sw = new StreamWriter(scriptFullName))
                {
                    sw.WriteLine(
                        loggerFormat,
                        VersionHelper.GetSesamStyleVersionNumber(),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        UserHelper.GetCurrentUserName());
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.Error("Serialize job.js file faild", ex);
            }
        }

        /// <summary>
        /// Returns false when the file is absent or its Uid cannot be read, and true only when the
        /// file holds a Uid different from jobUid.
        /// </summary>
        private static bool WorkflowFileExists(string workflowFile, Guid jobUid)
        {
            if (!File.Exists(workflowFile))
            {
                return false;
            }

            Guid uid;
            if (!DataAccessUtility.TryGetJobUidFromWorkflowFile(workflowFile, out uid))
            {
                return false;
            }

            return uid != jobUid;
        }

        /// <summary>
        /// Text containing a directory separator is returned unchanged as a full path; otherwise
        /// Pile becomes root\Pile\Pile.xml.
        /// </summary>
        private string ConvertNameToWorkflowFile(string name)
        {
            if (name.Contains(Path.DirectorySeparatorChar) ||
                name.Contains(Path.AltDirectorySeparatorChar))
            {
                return name;
            }
            return Path.Combine(_optionsService.Retrieve().RootWorkspace, name + Path.DirectorySeparatorChar + name + ".xml");
        }        

        #region workspace change

        /// <summary>
        /// On a job's first change, every other activity is seeded with its current workspace as
        /// both old and new, so cleanup has a baseline. The changed activity is then recorded with
        /// its real old and new values.
        /// </summary>
        public void TraceWorkspaceChanges(Job job, Guid activityId, string oldWorkspace, string newWorkspace)
        {
            if (!_workspaceTracer.ContainsKey(job.Uid))
            {
                _workspaceTracer.Add(job.Uid, new JobWorkspaceChangeHistory());

                var activityModels = job.GetAllActivityProperties(x => x);
                foreach (var activityModel in activityModels.Where(x => x.Uid != activityId))
                {
                    _workspaceTracer[job.Uid].TraceWorkspaceChange(activityModel.Uid, activityModel.Workspace,
                                                                   activityModel.Workspace);
                }
            }
            _workspaceTracer[job.Uid].TraceWorkspaceChange(activityId, oldWorkspace, newWorkspace);
        }

        /// <summary>
        /// The destination history is created if needed, even when the source has none, in which
        /// case it stays empty.
        /// </summary>
        public void CopyWorkspaceTraces(Guid srcJobId, Guid destJobId)
        {
            if (!_workspaceTracer.ContainsKey(destJobId))
            {
                _workspaceTracer.Add(destJobId, new JobWorkspaceChangeHistory());
            }

            if (_workspaceTracer.ContainsKey(srcJobId))
            {
                _workspaceTracer[destJobId].CopyWorkspaceTraces(_workspaceTracer[srcJobId]);
            }
        }

        /// <summary>
        /// Runs only if workspaces were traced while the job was open. Traced activity folders that
        /// no activity still uses, and traced job folders other than the current workspace, are
        /// deleted when empty. The history is then dropped.
        /// </summary>
        private void DeleteEmptyDirectoriesForSave(Job job)
        {
            if (!_workspaceTracer.ContainsKey(job.Uid))
            {
                return;
            }

            // delete the empty directories, which were created while job is opened
            var finalActivities = job.GetAllActivityProperties(x => x.Workspace);

            var modifiedActivities = _workspaceTracer[job.Uid].GetAllModifiedActivityWorkspaces(job.Uid);
            modifiedActivities = modifiedActivities.Where(x => !finalActivities.Contains(x, StringComparer.OrdinalIgnoreCase));
            DeleteFolders(modifiedActivities, false);

            var modifiedJobFolder = _workspaceTracer[job.Uid].GetModifiedWorkspace(job.Uid)
                .Where(x => !job.Workspace.Equals(x, StringComparison.OrdinalIgnoreCase));
            DeleteFolders(modifiedJobFolder, true);

            _workspaceTracer.Remove(job.Uid);
        }

        /// <summary>
        /// A folder counts as empty when it holds no files at any depth, except that for job
        /// folders the files from Job.GetJobFiles are ignored. A non-empty folder is warned about
        /// and kept. Errors are logged per folder, so the loop continues.
        /// </summary>
        private static void DeleteFolders(IEnumerable<string> items, bool isJobFolder)
        {
            foreach (var item in items)
            {
                try
                {
                    if (!Directory.Exists(item)) continue; // not exist and not need to delete
                    var di = new DirectoryInfo(item);
                    var fileList = isJobFolder ? Job.GetJobFiles(item, null) : new string[0];

                    if (di.EnumerateFiles("*", SearchOption.AllDirectories).Select(x => x.FullName).Except(fileList).Any())
                    {
                        Logger.WarnFormat("The directory is not empty: {0}.", item);
                        continue;
                    }

                    IOHelper.DeleteDir(item);
                }
                catch (Exception ex)
                {
                    Logger.Error("Delete empty directories from Job failed.", ex);
                }
            }
        }

        /// <summary>
        /// Traced activity folders that were not originals are deleted if empty. A never-saved job
        /// loses every traced job folder, while a saved job keeps its original workspace. Afterward
        /// the job leaves both the new-job set and the tracer.
        /// </summary>
        private void DeleteEmptyDirectoriesForUnsave(Job job)
        {
            if (!_workspaceTracer.ContainsKey(job.Uid))
            {
                return;
            }

            // delete the empty directories, which were created while job is opened
            var originals = _workspaceTracer[job.Uid].GetActivityOriginalFolders(job.Uid);
            var modifiedActivities = _workspaceTracer[job.Uid].GetAllModifiedActivityWorkspaces(job.Uid)
                .Where(x => !originals.Contains(x, StringComparer.OrdinalIgnoreCase));
            DeleteFolders(modifiedActivities, false);

            var originalJobWorkspace = _workspaceTracer[job.Uid].GetOriginalWorkspace(job.Uid);

            var modifiedJobFolder = _workspaceTracer[job.Uid].GetModifiedWorkspace(job.Uid);
            // An unsaved new job has no original folder to keep, so every traced job folder is a
            // candidate for deletion.
            var deletedJobFolder = _newJobs.ContainsKey(job.Uid) ? modifiedJobFolder
                : modifiedJobFolder.Where(x => !x.Equals(originalJobWorkspace, StringComparison.OrdinalIgnoreCase));

            // unsave a saved job, rename the modified folder to original folder name
            if (!string.IsNullOrWhiteSpace(originalJobWorkspace))
            {
                foreach (var folder in deletedJobFolder)
                {
                    Job.RenameJobFiles(folder, originalJobWorkspace);
                }
            }

            DeleteFolders(deletedJobFolder, true);

            _newJobs.Remove(job.Uid);
            _workspaceTracer.Remove(job.Uid);
        }

        #endregion

        #region event aggregation

        private void HandleDocumentOpened(Presentation.Core.DocumentOpenedMessage message)
        {
            var doc = message.Document as IJobHost;
            // Only documents that implement IJobHost are tracked, keyed by their job's Uid.
            if (doc != null) _openedJobs.Add(doc.Job.Uid, doc.Job);
        }

        private void HandleDocumentClosed(Presentation.Core.DocumentClosedMessage message)
        {
            var doc = message.Document as IJobHost;
            if (doc != null) _openedJobs.Remove(doc.Job.Uid);
        }

        private void HandleActiveDocumentChanged(Presentation.Core.ActiveDocumentChangedMessage message)
        {
            var doc = message.Document as IJobHost;
            // A non-job document, or no document, clears both the current job and the current
            // activity. Each setter publishes only if its value changes.
            CurrentJob = doc == null ? null : doc.Job;
            CurrentActivity = doc == null ? null : doc.SelectedActivity;
        }

        private void HandleSelectedActivityChanged(SelectedActivityChangedMessage message)
        {
            var job = message.NewActivity.FindJob();
            // A selection from a job other than the current one leaves CurrentActivity unchanged.
            if (job != null && CurrentJob != null && job.Uid == CurrentJob.Uid)
            {
                CurrentActivity = message.NewActivity;
            }
        }

        #endregion
    }
}
