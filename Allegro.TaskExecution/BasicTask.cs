/*
 * Three task classes that run either an atomic activity or a delegate against the execution
 * context. BasicTask<T, C> and BasicTask<C> act only when the context is of type C; BasicTask<T,
 * C> does nothing otherwise, while BasicTask<C> throws. The non-generic BasicTask looks up a
 * context derived for itself, checks its If condition, and pauses or exits on suspend or abort
 * before running. In each class an atomic activity takes precedence over any delegate and runs
 * only when its CanExecute returns true.
 */
using System;

namespace Allegro.TaskExecution
{
    [Obsolete("Use the RunActivity task instead")]
    public class BasicTask<T, C> : Task where C : IExecutionContext
    {
        /// <summary>
        /// The constructors each set at most one executor. If several are assigned through the
        /// public fields, Executor wins over TaskExecutor, which wins over GeneralExecutor.
        /// </summary>
        public ExecuteInContext<T, C> Executor;
        public ExecuteInTaskContext<T, C> TaskExecutor;
        public ExecuteInContext GeneralExecutor;

        public BasicTask()
        {

        }

        public BasicTask(ExecuteInContext executor)
        {
            GeneralExecutor = executor;
        }

        public BasicTask(ExecuteInContext<T, C> executor)
        {
            Executor = executor;
        }

        /// <summary>
        /// Provide a task executor that receives an self-reference to the task -- can be useful for connecting the calling
        /// entity with the executor
        /// </summary>
        /// <param name="executor"></param>
        public BasicTask(ExecuteInTaskContext<T, C> executor)
        {
            TaskExecutor = executor;
        }

        public BasicTask(ITaskActivity activity)
        {
            // Task.Activity ignores null, so passing null leaves Activity unset.
            Activity = activity;
        }
        protected override void ExecuteTask(IExecutionContext context)
        {
            // A context that is not of type C makes this task a silent no-op.
            if (context is C)
            {
                // An activity that is not an IAtomicTaskActivity is ignored here, and the
                // delegates are tried instead.
                IAtomicTaskActivity atomicActivity = Activity as IAtomicTaskActivity;
                if (atomicActivity != null)
                {

                    if (atomicActivity.CanExecute(context))
                    {
                        atomicActivity.Execute(this, context);
                    }
                }
                else
                {
                    if (Executor != null)
                    {
                        Executor((C)context);
                    }
                    else
                    {
                        if (TaskExecutor != null)
                        {
                            TaskExecutor(this, (C)context);
                        }
                        else if (GeneralExecutor != null)
                        {
                            // With no atomic activity and no delegate, the task finishes without
                            // doing any work.
                            GeneralExecutor(context);
                        }
                    }
                }
            }
        }
    }


    [Obsolete("Use the RunActivity task instead")]
    public class BasicTask<C> : Task where C : IExecutionContext
    {
        public BasicTask()
        {

        }

        public BasicTask(ITaskActivity activity)
        {
            Activity = activity;
        }
        protected override void ExecuteTask(IExecutionContext context)
        {
            if (context is C)
            {
                IAtomicTaskActivity atomicActivity = Activity as IAtomicTaskActivity;
                if (atomicActivity != null)
                {

                    if (atomicActivity.CanExecute(context))
                    {
                        atomicActivity.Execute(this, context);
                    }
                }
                else
                {
                    // Unlike BasicTask<T, C>, this variant has no delegate fallback, so a missing
                    // or non-atomic activity is logged and thrown as an error.
                    string msg = "Basic task not initialized. Missing activity";
                    Log.Error(msg, this, LogEventTypes.FailureEvent);
                    throw new ApplicationException(msg);
                }
            }
            else
            {
                // A context of the wrong type is logged and raised as an ArgumentException rather
                // than ignored.
                string msg = "Illegal context argument";
                Log.Error(msg, this, LogEventTypes.FailureEvent);
                throw new ArgumentException(msg);
            }
        }
    }

    [Obsolete("Use the RunActivity task instead")]
    public class BasicTask : Task
    {
        public ExecuteInContext<object, IExecutionContext> Executor;
        public ExecuteInTaskContext<object, IExecutionContext> TaskExecutor;
        public IExecutionCondition If { get; set; }

        public BasicTask()
        {

        }

        public BasicTask(ITaskActivity activity)
        {
            Activity = activity;
        }


        public BasicTask(ExecuteInContext<Object, IExecutionContext> executor)
        {
            Executor = executor;
        }

        /// <summary>
        /// Provide a task executor that receives an self-reference to the task -- can be useful for connecting the calling
        /// entity with the executor
        /// </summary>
        /// <param name="executor"></param>
        public BasicTask(ExecuteInTaskContext<object, IExecutionContext> executor)
        {
            TaskExecutor = executor;
        }



        protected override void ExecuteTask(IExecutionContext context)
        {
            // Uses the context stored under this task in the current context's derived contexts,
            // falling back to the context passed in, so If, the activity and the executors all see
            // the task's own context.
            IExecutionContext taskContext = GetTaskExecutionContext(this, context);


            if (If != null)
            {
                // A false condition returns before the suspend/abort check and without doing any
                // work.
                bool isTrue = If.IsTrue(taskContext);

                if (
                    !isTrue)
                    return;
            }

            // Blocks while the job is suspended and exits if it was aborted, before any work
            // starts.
            CheckIfSuspendOrAbort(taskContext);

            IAtomicTaskActivity atomicActivity = Activity as IAtomicTaskActivity;
            if (atomicActivity != null)
            {
                if (atomicActivity.CanExecute(taskContext))
                {
                    atomicActivity.Execute(this, taskContext);
                }
            }
            else
            {
                if (Executor != null)
                {
                    Executor(taskContext);
                }
                else
                {
                    if (TaskExecutor != null)
                    {
                        TaskExecutor(this, taskContext);
                    }
                    else
                    {
                        // Reached only when there is no atomic activity and neither delegate is
                        // set; the message names the task.
                        string msg = string.Format("Illegal context argument when executing BasicTask {0}", Name);
                        Log.Error(msg, this, LogEventTypes.FailureEvent);
                        throw new ArgumentException(msg);
                    }
                }
            }
        }
    }
}
