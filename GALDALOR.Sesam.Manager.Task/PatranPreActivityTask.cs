using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

using GALDALOR.BRIX.TaskExecution.ExecutionModel;
using GALDALOR.Sesam.Commons.ExecutionModel;
using GALDALOR.Sesam.Manager.Task.Util;

namespace GALDALOR.Sesam.Manager.Task
{
	/// <summary>
	/// Class to support Pre Activity Patran Code.
	/// </summary>
	public class PatranPreActivityTask : SesamExecutableTask<SesamExecutableContext>
	{
        /// <summary>
        /// Execute the Patran during the PreActivityPhase.
        /// </summary>
        /// <param name="scope">The scope of the Task.</param>
        /// <param name="context">The context of the Task.</param>
        protected override void ExecuteTask(IScope scope, SesamExecutableContext context)
        {
            // ExecuteTask only forwards here; all argument and file checks live in ExecuteTaskImp.
            ExecuteTaskImp(scope, context);
        }

        /// <summary>
        /// Execute the Task
        /// </summary>
        /// <param name="scope">The scope to execute in</param>
        /// <param name="context">The context to execute in</param>
        private void ExecuteTaskImp(IScope scope, SesamExecutableContext context)
        {
            // parameter checking
            if (scope == null)
            {
                throw new ArgumentNullException("scope", "Scope not specified.");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context", "Context not specified.");
            }
            // Application comes from the base class and is formatted into every status and error
            // message below.
            if (Application == null)
            {
                throw new ApplicationException("Application not specified.");
            }

            string errorMessage;

            // A relative executable name is checked against the current directory of this process,
            // not against the task's working directory.
            string executableName = DefaultExecutableName;
            if (!File.Exists(executableName))
            {
                errorMessage = string.Format(ExecutableNotFoundMessage, context.Name, Application, executableName);
                throw new ArgumentException(errorMessage);
            }

            // The child is started in this folder, so it must exist before launch.
            if (!Directory.Exists(context.WorkingDirectory))
            {
                errorMessage = string.Format(WorkingDirectoryNotFoundMessage, context.Name, Application, context.WorkingDirectory);
                throw new ArgumentException(errorMessage);
            }

            // set status for feedback
            scope.Status = string.Format(ExecutionStartingMessage, context.Name, Application, executableName);
            scope.Update();

            // try to execute the Patran.exe with these arguments
            ProcessStartInfo psi = new ProcessStartInfo(executableName, context.Arguments);
            // The helper reads only FileName, Arguments, WorkingDirectory, WindowStyle and
            // CreateNoWindow from psi; other settings have no effect on the launch.
            psi.WorkingDirectory = context.WorkingDirectory;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;

            // launch Patran
            ProcessInformation pinfo = PatranPreProcessHelper.CreateProcess(psi, true);

            // A null trace message turns tracing off for this step.
            if (ExecutionStartedTraceMessage != null)
            {
                Trace.WriteLine(string.Format(ExecutionStartedTraceMessage, context.Name, Application, executableName));
            }

            // Blocks until the child exits. An abort or suspend throws out of here and skips the
            // exit-code check.
            OnProcessRunning(scope, context, pinfo);

            // Throws if the exit status of the handle cannot be read.
            int exitCode = PatranPreProcessHelper.GetExitCode(pinfo);

            // inform about application exit
            OnApplicationExit(scope, context, exitCode);

            // Any other code is written to Status and then raised as a SesamException.
            if( exitCode == ExpectedReturnCode )
            {
                // set status for feedback
                scope.Progress = 1;

                scope.Status = string.Format(ExecutionCompletedMessage, context.Name, Application, 0);
                scope.Update();
            }
            else
            {
                errorMessage = string.Format(ExecutionFailedMessage, context.Name, Application, executableName, exitCode);
                scope.Status = errorMessage;
                scope.Update();
                throw new SesamException(errorMessage);
            }
        }

        /// <summary>
        /// Method called when the process is running
        /// Waits for the process to finish and deals with communications.
        /// </summary>
        /// <param name="scope">State information.</param>
        /// <param name="context">Overall information.</param>
        /// <param name="p">Process object for process.</param>
        protected virtual void OnProcessRunning(IScope scope, SesamExecutableContext context, ProcessInformation p)
        {
            // Counts completed sleeps, so each tick is one UpdateInterval of run time.
            int tickCount = 0;
            while (!PatranPreProcessHelper.HasExited(p))
            {
                // Looked up again on every pass; GetProcessById throws ArgumentException when no
                // process with that id is running.
                Process process = Process.GetProcessById(p.dwProcessId);

                // The child tree is killed before the exception is rethrown, so it does not keep
                // running after the task has stopped.
                try
                {
                    // checks to see if we should stop
                    scope.CheckIfSuspendOrAbort();
                }
                catch (Exception )
                {
                    // if this is a problem, destroy the process
                    ProcessUtilities.KillRecursively(process);

                    scope.State = TaskProgressEventType.Aborted;
					scope.Status = string.Format(AbortedMessage, context.Name, Application, null);
                    scope.Update();
                    // A bare throw keeps the original exception type and stack trace.
                    throw;
                }

                // tick count starts zero
                Thread.Sleep(UpdateInterval);
                // Incremented after the sleep, so the first check sees 1.
                tickCount++;

                // updates the status & progress on each of the first ticks, then after every 5th tick
				if (tickCount % 5 == 0 || tickCount < 10)
				{
					// Runs on ticks 1 to 9, then on 10, 15, 20 and so on; tick 12 is skipped.
					double newProgress = ReadProgress(context);
					// Zero, negative or NaN readings leave the previous progress in place.
					if (newProgress > 0.0 && !Double.IsNaN(newProgress))
					{
                        scope.Progress = newProgress;
						scope.Update();
					}

                    // The status is refreshed on every update tick, even when the progress is
                    // unchanged.
                    UpdateStatus(scope, context, process);
                }
            }
        }
    }
}
