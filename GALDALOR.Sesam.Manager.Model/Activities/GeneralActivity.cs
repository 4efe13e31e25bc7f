/*
 * Models an activity that runs a user-chosen program or file with free-form arguments and a
 * console window style. CreateExecutableTask returns a composite of three subtasks added in order:
 * a pre-execution callback, the program run, and a post-execution callback. Both callbacks are
 * sent through the captured SynchronizationContext, and a failure inside one is rethrown on the
 * task thread as a plain Exception carrying only the message. CreateContext supplies the name, the
 * arguments and the workspace as the working directory for the run.
 */
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Commons.ExecutionModel;
using System.IO;
using System;
using System.Linq;
using System.Threading;
using GALDALOR.Sesam.Manager.Task;
using System.Diagnostics;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class GeneralActivity : LeafActivity
    {
        protected static readonly ObservableProperty<string> CommandLineArgumentsProperty =
           ObservableProperty.Register<GeneralActivity, string>(
               x => x.CommandLineArguments,
               string.Empty);

        /// <summary>
        /// Validation only adds a warning, so a program path that does not exist still leaves the
        /// activity usable.
        /// </summary>
        protected static readonly ObservableProperty<string> ProgramNameProperty =
            ObservableProperty.Register<GeneralActivity, string>(
                x => x.ProgramName,
                string.Empty,
                PropertyMetadataOptions.Validate,
                ValidateProgramNameCallback);

        /// <summary>
        /// Defaults to Interactive. Only Background changes the window style, in
        /// CreateExecutableTask.
        /// </summary>
        protected static readonly ObservableProperty<ConsoleStyleType> ConsoleStyleProperty =
            ObservableProperty.Register<GeneralActivity, ConsoleStyleType>(
            x => x.ConsoleStyle,
            ConsoleStyleType.Interactive);

        [Category("General")]
        [PropertyOrder(32)]
        [Browsable(true)]
        [Description("Command line arguments")]
        public string CommandLineArguments
        {
            get { return GetValue(CommandLineArgumentsProperty); }
            set { SetValue(CommandLineArgumentsProperty, value); }
        }

        [PropertyOrder(3)]
        [Category("General")]
        [Description("Name of program to execute")]
        [Browsable(true)]
        public string ProgramName
        {
            get { return GetValue(ProgramNameProperty); }
            set { SetValue(ProgramNameProperty, value); }
        }

        [Category("General")]
        [PropertyOrder(28)]
        [Description("Mode of execution for console applications")]
        public ConsoleStyleType ConsoleStyle
        {
            get { return GetValue(ConsoleStyleProperty); }
            set { SetValue(ConsoleStyleProperty, value); }
        }

        [Browsable(false)]
        public string FileFilter
        {
            // The first filter covers executables. The document, PDF and All Files entries allow
            // non-executable targets, for which the exit code is ignored.
            get { return "Executable Files (.exe; .bat; .cmd)|*.exe;*.bat;*.cmd|Word Document (.doc;.docx)|*.doc;*.docx|Excel Document (.xls;.xlsx)|*.xls;*.xlsx|PDF file (.pdf)|*.pdf|All Files|*.*"; }
        }

        public string ProgramFilesFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
        }

        /// <summary>
        /// Neither hasPrePostAction nor selectedActivities changes which program runs. The flag
        /// only adds the optional pre- and post-execution steps.
        /// </summary>
        public override IExecutableTask CreateExecutableTask(bool hasPrePostAction, System.Collections.Generic.IList<System.Guid> selectedActivities)
        {
            var group = new CompositeExecutableTask();
            group.NotifyProgress(TaskProgressNotified, true);

            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext(); // off the UI thread: runs on the worker

            // The status object is captured by the closure, set inside Send and read after it.
            // Because Send runs the delegate synchronously, the result is visible by the time it
            // is checked.
            var preExecutionTask = new ExecuteActionTask<Object>((scope, result) =>
                {
                    CallBackStatus status = new CallBackStatus() { Result = CallBackResult.Success };
                    context.Send(m =>
                        {
                            try
                            {
                                PreExecution();

                                if (hasPrePostAction)
                                {
                                    OptionalPreExecution();
                                }
                            }
                            catch (Exception ex)
                            {
                                status.Result = CallBackResult.Error;
                                status.ErrorMessage = ex.Message;
                            }
                        }, null);

                    // Only the message of the original exception is carried over. The new
                    // Exception fails the pre-execution subtask.
                    if (status.Result == CallBackResult.Error)
                    {
                        throw new Exception(status.ErrorMessage);
                    }
                });

            // SkipApplicationFind is set and ProgramName is passed as DefaultExecutableName, so
            // the configured path is used directly.
            var executionTask = new SesamExecutableTask<SesamExecutableContext>
            {
                Application = Name,
                DefaultExecutableName = ProgramName,
                SkipApplicationFind = true,
                ExecutableNotFoundMessage = String.Format("{0} specified Program can not be found!", Name),
                AbortedMessage = string.Format("{0}'s execution was aborted!", Name),
            };

            // For a file such as report.pdf, the exit code is not treated as success or failure.
            if (!IsExecutionFile())
            {
                executionTask.IgnoreApplicationExitCode = true;
            }

            // Background hides the window, and any other style shows it normally.
            switch (ConsoleStyle)
            {
                case ConsoleStyleType.Background:
                    executionTask.TaskWindowStyle = ProcessWindowStyle.Hidden;
                    break;
                default:
                    executionTask.TaskWindowStyle = ProcessWindowStyle.Normal;
                    break;
            }

            var postExecutionTaks = new ExecuteActionTask<Object>((scope, result) =>
                {
                    CallBackStatus status = new CallBackStatus { Result = CallBackResult.Success };
                    context.Send(m =>
                            {
                                try
                                {
                                    PostExecution();

                                    if (hasPrePostAction)
                                    {
                                        OptionalPostExecution();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    status.Result = CallBackResult.Error;
                                    status.ErrorMessage = ex.Message;
                                }
                            }, null);

                    if (status.Result == CallBackResult.Error)
                    {
                        throw new Exception(status.ErrorMessage);
                    }
                });

            // The subtasks are added in this order: preparation, program run, then
            // post-processing.
            group.AddSubTask(preExecutionTask);
            group.AddSubTask(executionTask);
            group.AddSubTask(postExecutionTaks);

            return group;
        }

        /// <summary>
        /// The working directory is the activity's Workspace, and the arguments are passed exactly
        /// as entered.
        /// </summary>
        public override object CreateContext(System.Collections.Generic.IList<System.Guid> selectedActivities)
        {
            var context = new SesamExecutableContext
            {
                Name = Name,
                Arguments = CommandLineArguments,
                WorkingDirectory = Workspace,
            };

            return context;
        }

        private static void ValidateProgramNameCallback(GeneralActivity owner, string value, ValidationArgs args)
        {
            // A blank value raises no warning. A non-blank path that is missing on disk raises
            // one.
            if (!string.IsNullOrWhiteSpace(value) && !File.Exists(value))
            {
                args.AddWarning("Specified Program doesn't exit!");
            }
        }

        private bool IsExecutionFile()
        {
            var exts = new[] { ".exe", ".bat", ".cmd" };
            var ext = Path.GetExtension(ProgramName);
            // The comparison ignores case, so RUN.BAT counts as executable. A name without an
            // extension gives an empty string and returns false.
            if (ext != null && exts.Contains(ext, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
