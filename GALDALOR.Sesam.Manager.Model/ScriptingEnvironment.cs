/*
 * Exposes job, rename, import/export and exit operations as methods that forward to the job
 * manager, import/export service and application service. This holds the job that import and
 * export act on: exports throw when it is null, while imports pass it through unchecked.
 * ExecutionTimeoutOn reads and writes the options object from IOptionsService on each access, and
 * Exit uses that flag to decide whether to wait before exiting.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Script;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model
{
    public class ScriptingEnvironment : IScriptingEnvironment
    {
        private readonly IJobManager jobManager;
        private readonly IImportExportService importExportService;
        private readonly IApplicationService applicationService;

        public ScriptingEnvironment(IJobManager jobManager, IImportExportService importExportService, IApplicationService applicationService)
        {
            this.jobManager = jobManager;
            this.importExportService = importExportService;
            this.applicationService = applicationService;
        }

        /// <summary>
        /// Nothing is cached here; each get and set resolves the options service and calls Retrieve
        /// again.
        /// </summary>
        public bool ExecutionTimeoutOn
        {
            get
            {
                var optionsService = ServiceContainer.Current.Resolve<IOptionsService>();
                return optionsService.Retrieve().ExecutionTimeoutOn;
            }

            set
            {
                var optionsService = ServiceContainer.Current.Resolve<IOptionsService>();
                optionsService.Retrieve().ExecutionTimeoutOn = value;
            }
        }

        /// <summary>
        /// The target job for the import and export methods; nothing in this class sets it.
        /// </summary>
        public Job This { get; set; }

        public Job CreateJob()
        {
            return jobManager.CreateJob();
        }

        public Job CreateJob(string workflowFile)
        {
            return jobManager.CreateJob(workflowFile);
        }

        public Job OpenJob(string workflowFile)
        {
            return jobManager.OpenJob(workflowFile);
        }

        /// <summary>
        /// Closes the job manager's current job, and throws when no job is current.
        /// </summary>
        public void CloseJob()
        {
            if (jobManager.CurrentJob == null)
            {
                throw new Exception("This method can only be used inside a job.");
            }
            jobManager.CloseJob(jobManager.CurrentJob.Uid);
        }

        /// <summary>
        /// Forwards the file name to jobManager.CloseJob; no current job is needed.
        /// </summary>
        public void CloseJob(string workflowFile)
        {
            jobManager.CloseJob(workflowFile);
        }

        /// <summary>
        /// Rename checks the name with the activity's own validation and throws the first error's
        /// content, so the name is assigned only when no result is an error.
        /// </summary>
        public void Rename(Activity activity, string newName)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }
            var validationArgs = new ValidationArgs(Activity.NameProperty);
            activity.ValidateName(newName, validationArgs);
            var errors = validationArgs.Results.Where(r => r.IsError).ToList();
            if (errors.Count > 0)
            {
                throw new Exception(errors[0].Content);
            }
            activity.Name = newName;
        }

        /// <summary>
        /// This is passed unchecked; only the export methods reject a null This.
        /// </summary>
        public void ImportJs(string fileName)
        {
            importExportService.ImportJs(fileName, This);
        }

        public void ExportJs(string fileName)
        {
            if (This == null)
            {
                throw new InvalidOperationException("There is no job to be exported.");
            }
            importExportService.ExportJs(fileName, This);
        }

        public void ImportXml(string fileName)
        {
            importExportService.ImportXml(fileName, This);
        }

        public void ExportXml(string fileName)
        {
            if (This == null)
            {
                throw new InvalidOperationException("There is no job to be exported.");
            }
            importExportService.ExportXml(fileName, This);
        }

        public void ImportZip(string fileName)
        {
            importExportService.ImportZip(fileName, This);
        }

        public void ExportZip(string fileName)
        {
            if (This == null)
            {
                throw new InvalidOperationException("There is no job to be exported.");
            }
            // The third argument to ExportZip is always null here.
            importExportService.ExportZip(fileName, This, null);
        }

        public void ImportJnl(string fileName)
        {
            importExportService.ImportJnl(fileName, This);
        }

        public void Exit()
        {
            //When some animation has not complete, the wpf framework will encounter
            //stack overflow error when do exit immediately
            //So it is better to hold on the current thread, until all the animation have finished
            var optionsService = ServiceContainer.Current.Resolve<IOptionsService>();
            var options = optionsService.Retrieve();
            if (options.ExecutionTimeoutOn)
            {
                // The loop runs while the counter is at least 0, so it takes 101 passes of about
                // 100 ms each, roughly 10 seconds, with a background-priority layout update on the
                // UI dispatcher each time.
                var approxTimeOut = 10 * 1000;
                while (approxTimeOut >= 0)
                {
                    Thread.Sleep(100);
                    approxTimeOut -= 100;
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => Application.Current.MainWindow.UpdateLayout()));
                }
            }
            // Exits with code 0 whether or not the wait ran.
            applicationService.Exit(0);
        }
    }
}
