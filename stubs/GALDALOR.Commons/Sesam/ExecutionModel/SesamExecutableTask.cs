// Stands in for the maker's GALDALOR.Sesam.Commons.ExecutionModel: the task that runs one Sesam program as a process in the
// working directory (found through the application-version stand-in unless SkipApplicationFind), watches it for abort,
// and checks its exit code. Off Windows a .exe program is started through mono.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GALDALOR.ApplicationVersionManager.Core;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;

namespace GALDALOR.Sesam.Commons.ExecutionModel
{
    public class SesamExecutableContext
    {
        public string Name { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }
    }

    public class SesamException : Exception
    {
        public SesamException(string message)
            : base(message)
        {
        }
    }

    public class SesamExecutableTask<TContext> : ExecutableTask<TContext>
        where TContext : SesamExecutableContext
    {
        public SesamExecutableTask()
        {
            UpdateInterval = 250;
            TaskWindowStyle = ProcessWindowStyle.Hidden;
            ExecutableNotFoundMessage = "{0}: the program of {1} is not found at '{2}'.";
            WorkingDirectoryNotFoundMessage = "{0}: the working directory '{2}' of {1} is not found.";
            ExecutionStartingMessage = "{0}: starting {1} ({2}).";
            ExecutionCompletedMessage = "{0}: {1} completed.";
            ExecutionFailedMessage = "{0}: {1} ({2}) failed with exit code {3}.";
            AbortedMessage = "{0}: {1} was aborted.";
        }

        public string Application { get; set; }

        public string DefaultExecutableName { get; set; }

        public bool SkipApplicationFind { get; set; }

        public bool IgnoreApplicationExitCode { get; set; }

        public int ExpectedReturnCode { get; set; }

        /// <summary>Milliseconds between two looks at the running program.</summary>
        public int UpdateInterval { get; set; }

        public ProcessWindowStyle TaskWindowStyle { get; set; }

        public string ExecutableNotFoundMessage { get; set; }

        public string WorkingDirectoryNotFoundMessage { get; set; }

        public string ExecutionStartingMessage { get; set; }

        public string ExecutionStartedTraceMessage { get; set; }

        public string ExecutionCompletedMessage { get; set; }

        public string ExecutionFailedMessage { get; set; }

        public string AbortedMessage { get; set; }

        protected override void ExecuteTask(IScope scope, TContext context)
        {
            if (scope == null)
            {
                throw new ArgumentNullException("scope", "Scope not specified.");
            }

            if (context == null)
            {
                throw new ArgumentNullException("context", "Context not specified.");
            }

            string executable = FindExecutable();
            if (string.IsNullOrEmpty(executable) || !File.Exists(executable))
            {
                throw new ArgumentException(string.Format(ExecutableNotFoundMessage, context.Name, Application, executable));
            }

            if (!Directory.Exists(context.WorkingDirectory))
            {
                throw new ArgumentException(string.Format(WorkingDirectoryNotFoundMessage, context.Name, Application, context.WorkingDirectory));
            }

            scope.Status = string.Format(ExecutionStartingMessage, context.Name, Application, executable);
            scope.Update();

            int exitCode = ExpectedReturnCode;
            using (Process process = Process.Start(CreateStartInfo(executable, context)))
            {
                if (ExecutionStartedTraceMessage != null)
                {
                    Trace.WriteLine(string.Format(ExecutionStartedTraceMessage, context.Name, Application, executable));
                }

                // a document handed to an already running program leaves no process to watch
                if (process != null)
                {
                    WaitForExit(scope, context, process);
                    exitCode = process.ExitCode;
                }
            }

            OnApplicationExit(scope, context, exitCode);
            if (IgnoreApplicationExitCode || exitCode == ExpectedReturnCode)
            {
                scope.Progress = 1;
                scope.Status = string.Format(ExecutionCompletedMessage, context.Name, Application, exitCode);
                scope.Update();
            }
            else
            {
                string errorMessage = string.Format(ExecutionFailedMessage, context.Name, Application, executable, exitCode);
                scope.Status = errorMessage;
                scope.Update();
                throw new SesamException(errorMessage);
            }
        }

        protected virtual double ReadProgress(TContext context)
        {
            return double.NaN;
        }

        protected virtual void UpdateStatus(IScope scope, TContext context, Process process)
        {
        }

        protected virtual void OnApplicationExit(IScope scope, TContext context, int exitCode)
        {
        }

        private string FindExecutable()
        {
            if (!SkipApplicationFind)
            {
                var application = AppVersionServiceLocator.Default.AppVersionSearcher.FindAllApplications()
                    .Where(a => string.Equals(a.Name, Application, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(a => a.IsDefault)
                    .FirstOrDefault();
                if (application != null)
                {
                    return application.ExeFilePath;
                }
            }

            return DefaultExecutableName;
        }

        private ProcessStartInfo CreateStartInfo(string executable, TContext context)
        {
            var startInfo = new ProcessStartInfo(executable, context.Arguments)
            {
                WorkingDirectory = context.WorkingDirectory,
                WindowStyle = TaskWindowStyle,
                CreateNoWindow = TaskWindowStyle == ProcessWindowStyle.Hidden,
                UseShellExecute = IgnoreApplicationExitCode
            };
            if (Environment.OSVersion.Platform == PlatformID.Unix
                && string.Equals(Path.GetExtension(executable), ".exe", StringComparison.OrdinalIgnoreCase))
            {
                startInfo.FileName = "mono";
                startInfo.Arguments = string.Format("\"{0}\" {1}", executable, context.Arguments);
                startInfo.UseShellExecute = false;
            }

            return startInfo;
        }

        private void WaitForExit(IScope scope, TContext context, Process process)
        {
            int tickCount = 0;
            while (!process.WaitForExit(UpdateInterval))
            {
                try
                {
                    scope.CheckIfSuspendOrAbort();
                }
                catch (Exception)
                {
                    KillTree(process.Id);
                    scope.State = TaskProgressEventType.Aborted;
                    scope.Status = string.Format(AbortedMessage, context.Name, Application, null);
                    scope.Update();
                    throw;
                }

                tickCount++;
                if (tickCount % 5 == 0 || tickCount < 10)
                {
                    double progress = ReadProgress(context);
                    if (progress > 0.0 && !double.IsNaN(progress))
                    {
                        scope.Progress = progress;
                        scope.Update();
                    }

                    UpdateStatus(scope, context, process);
                }
            }

            process.WaitForExit();
        }

        private static void KillTree(int processId)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                using (var taskkill = Process.Start(new ProcessStartInfo("taskkill", "/T /F /PID " + processId) { CreateNoWindow = true, UseShellExecute = false }))
                {
                    taskkill.WaitForExit();
                }

                return;
            }

            // children first listed (from /proc/<pid>/stat: "pid (name) state ppid ..."), then the parent killed, then the children
            var children = Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(d => d.All(char.IsDigit)).Where(d =>
            {
                try
                {
                    string stat = File.ReadAllText("/proc/" + d + "/stat");
                    return stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == processId.ToString();
                }
                catch (IOException)
                {
                    return false;
                }
            }).Select(int.Parse).ToList();
            try
            {
                Process.GetProcessById(processId).Kill();
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidOperationException)
            {
            }

            children.ForEach(KillTree);
        }
    }
}
