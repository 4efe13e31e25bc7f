using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace Allegro.TaskExecution
{
    /// <summary>
    /// Task represents the smallest unit of work and essentially is focused on commonality
    /// of persistence and execution 
    /// </summary>
    public abstract class Task : PersistentItem, ITask, ITaskControl, ITaskDebug, ITaskData
    {
        #region Properties

        /// <summary>
        /// Reference to activity that is executing in the context of this task
        /// </summary>
        [XmlIgnore]
        public ITaskActivity Activity
        {
            get { return activity; }

            set
            {
                // Null is ignored, so an activity once assigned cannot be cleared through this
                // property.
                if (value != null)
                {
                    activity = value;
                }
            }
        }

        /// <summary>
        /// Call up the parent hierarchy to get the top task
        /// </summary>
        [XmlIgnore]
        public ITask RootTask
        {
            get
            {
                ITask rootTask = null;
                if (_parentTask != null)
                {
                    // A task without a parent has a null root. Otherwise the root is the topmost
                    // ancestor: for C under B under A, C gets B.RootTask, which is A.
                    rootTask = _parentTask.RootTask ?? _parentTask;
                }

                return rootTask;
            }
        }

        /// <summary>
        /// Get/Set the parent of this task, if any
        /// </summary>
        [XmlIgnore]
        public ITask ParentTask  
        {
            get
            {
                return _parentTask;
            }

            set
            {
                _parentTask = value;
            }
        }

        [XmlIgnore]
        public IList<string> BreakPoints { get { return _breakPoints; } }


        #endregion
        

  

        #region Task Execution and control

        // the parent of this task, if any
        [NonSerialized, XmlIgnore]
        private ITask _parentTask;

        // Collection of tasks this one depends on.
        [NonSerialized, XmlIgnore]
        private List<ITask> _dependsOn;

        // used to communicate occurrence of task completion to waiting threads
        [NonSerialized, XmlIgnore]
        private ManualResetEvent _completionEvent;

        // the action itself
        [NonSerialized, XmlIgnore]
        private ITaskActivity activity;

        // breakpoints set on this task
        [NonSerialized, XmlIgnore]
        private List<string> _breakPoints;

        // Indicates if this task should clear its children contexts after it completes their execution - used to clear child variables 
        // after a "For/ForTree iteration". This way the user can set the variables to a value of their liking without relying on the
        // the value in the task. Default to false
        public bool ClearChildContextsWhenComplete { get; set; }


        /// <summary>
        /// Returns true if current conditions are such that this task can be executed.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public virtual bool CanExecute(IExecutionContext context)
        {
            // default behavior is for all tasks to execute, modify to return true only when specific cconditions are encountered
            return true;
        }
        /// <summary>
        /// Override this contract to provide task execution logic
        /// </summary>
        /// <param name="context"></param>
        public virtual void Execute(IExecutionContext context)
        {
            ITaskContextCoordination coordination = context as ITaskContextCoordination;

            if (context is ILocalContext)
            {
                ((ILocalContext)context).IsExecuting = true;
            }

            // Indicate task start
            PostEvent(context, ProgressEventType.Start, 0, "");

            PreExecute(coordination);

            // if job was aborted or suspended from outside, deal with it
            CheckIfSuspendOrAbort(context);

            // Steps run in a fixed order: Start event at 0, PreExecute (dependencies, breakpoint
            // "B"), abort/suspend check, the work, another check, Complete, Completed event at 1,
            // PostExecute (breakpoint "E").
            ExecuteTask(context);

            // if job was aborted or suspended from outside, deal with it
            CheckIfSuspendOrAbort(context);

            // If we completed (not aborted), then send out a completion event
            coordination.Complete(this);

            // infor those who care that the task has completed
            PostEvent(context, ProgressEventType.Completed, 1, "");

            // If ExecuteTask throws, Complete, the Completed event and this step are skipped, and
            // IsExecuting stays true. RunTask and RunTaskBatch catch the exception and call
            // Complete themselves.
            PostExecute(coordination);

            if (context is ILocalContext)
            {
                ((ILocalContext)context).IsExecuting = false;
            }
        }

        public virtual string GetTaskInformation()
        {
            // A null or empty Name falls back to the type's full name alone.
            if (string.IsNullOrEmpty(Name))
            {
                return GetType().FullName;
            }
            else
            {
                return string.Format("{0} (of type {1})", Name, GetType().FullName);   
            }
            
        }

        /// <summary>
        /// Work performed by this task - override in derived tasks
        /// </summary>
        /// <param name="context"></param>
        protected virtual void ExecuteTask(IExecutionContext context)
        {
        }

        /// <summary>
        /// Wait handle signalled when this task completes in the given context
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public EventWaitHandle CompletionEvent(ITaskContextCoordination context)
        {
            // The handle comes from the coordination context, not from the _completionEvent field
            // created in the constructor.
            return context.CompletionEvent(this);
        }


        #endregion

 


        #region Construction

        protected Task()
        {
            _dependsOn = new List<ITask>();
            _completionEvent = new ManualResetEvent(false);

            // Create our breakpoints as a copy from the default breakpoint list.
            _breakPoints = new List<string>(defaultBreakpoints);
        }

        /// <summary>
        /// Each task copies these names, so editing one task's BreakPoints leaves other tasks and
        /// the defaults alone. "B" and "E" are the names checked in PreExecute and PostExecute.
        /// </summary>
        private static readonly string[] defaultBreakpoints = { "B", "E" };


        protected Task(string name)
            : this()
        {
            this.Name = name;
        }

        public static Run Run()
        {
            return new Run();
        }


        public static Run Run(string name)
        {
            return new Run(name);
        }


        public static Run RunInSequence()
        {
            return new Run() { InSequence = true };
        }


        public static Run RunInSequence(string name)
        {
            return new Run(name) { InSequence = true };
        }

        public static RunActivity RunActivity()
        {
            return new RunActivity();
        }

        public static RunActivity RunActivity(ITaskActivity activity)
        {
            return new RunActivity() { Activity = activity };
        }


        #endregion




        #region Override Methods

        /// <summary>
        /// Block this task until tasks that were arranged to lead to it are completed - by turn handle propagating flow control 
        /// to its dependent tasks when it is its turn.
        /// Each instance that uses PreProcess should handle condition that the gates are already open
        /// </summary>
        /// <param name="context"></param>
        public virtual void PreExecute(ITaskContextCoordination context)
        {
            // Wait for all the tasks that were arranged to lead to this one to complete before we perform our work.
            foreach (ITaskControl dependsOn in _dependsOn)
            {
                // Dependencies are awaited in the order they were added, each without a timeout. A
                // null handle counts as nothing to wait for.
                EventWaitHandle handle = dependsOn.CompletionEvent(context);
                if (handle != null)
                {
                    handle.WaitOne();
                }
            }

            // Support task level debugging
            BreakIfBreakpointSet("B", context);

            // if job was aborted or suspended from outside, deal with it
            CheckIfSuspendOrAbort(context); // done at the PreExecute level to take the other classes that override this method advantage of the functionality


        }

        /// <summary>
        /// Reopen gates when task is complete and further task contexts are allowed, block otherwise
        /// </summary>
        public virtual void PostExecute(ITaskContextCoordination context)
        {
            BreakIfBreakpointSet("E", context);

            // if job was aborted or suspended from outside, deal with it
            CheckIfSuspendOrAbort(context); // done at the PreExecute level to take the other classes that override this method advantage of the functionality

        }

        /// <summary>
        /// Calculate progress for a specific task under the context of a task execution batch
        /// </summary>
        /// <param name="context">Task execution context we are reporting on</param>
        public virtual void ComputeProgress(IExecutionContext context)
        {
            IExecutionProgressAggregator aggregator = context.ProgressAggregator;

            if (aggregator == null)
                return;

            double progress = 0;

            // if composite task, recurse down to child tasks
            if (this is ICompositeTask)
            {
                ICompositeTask cTask = this as ICompositeTask;

                double numberOfSubtasks = cTask.Tasks.Count;

                /* Progress when we do not have subtasks is zero when we have not started, 50% if we are working and 100% when work is done */
                if (numberOfSubtasks.Equals(0))
                {
                    // A composite with no subtasks always reports 1.
                    progress = 1; // 100% Done
                }
                else
                {
                    double totalWeights = 0;

                    List<ITask> tasks;
                    TaskCollection taskCollection = cTask.Tasks;
                    lock (taskCollection)
                    {
                        // The list is copied under the lock so that the aggregator lookups below
                        // run without holding the collection. Children added after the copy are
                        // not counted this time.
                        tasks = new List<ITask>(taskCollection);
                    }

                    // we do the following thread unsafe operation to avoid holding up the task collection while we get the progress notifications
                    foreach (ITask task in tasks)
                    {
                        // get the current task progress %
                        double childTaskProgress = aggregator.GetProgress(task);

                        // now get the estimated duration -- then divide the progress by this estimated duration to get the relative contribution
                        double estimatedDuration = cTask.GetEstimatedDuration(task);

                        totalWeights += estimatedDuration;

                        progress += estimatedDuration * childTaskProgress;
                    }

                    // This is a mean weighted by estimated duration. Durations 3 and 1 with
                    // progress 0.5 and 1 give (1.5 + 1) / 4 = 0.625.
                    progress = progress / totalWeights;
                }

                // update the aggregator
                aggregator.UpdateProgress(this, progress, aggregator.ProgressMessage);
            }
            else // if atomic task, progress provided by corresponding activity, develop it
            {
                // An atomic task only reads what its activity reported and writes nothing back.
                progress = aggregator.GetProgress(this);
            }

            // Progress propagates upward, so each parent recomputes in its outer context when one
            // is derived. Only a task whose parent is not an ITaskControl invokes a callback, and
            // only one registered for this exact context.
            if (ParentTask is ITaskControl)
            {
                IExecutionContext parentContext = null;
                if (context is ITaskContextDerivation)
                {
                    parentContext = (context as ITaskContextDerivation).OuterContext;
                }

                if (parentContext == null)
                {
                    parentContext = context;
                }
                (ParentTask as ITaskControl).ComputeProgress(parentContext);
            }
            else
            {
                if (ProgressCallbacks != null && ProgressCallbacks.ContainsKey(context))
                    ProgressCallbacks[context].Invoke(this, context, ProgressEventType.Progress, progress, aggregator.ProgressMessage);
            }
        }
        #endregion



        #region Xml IO



        protected override void SaveContent(XmlWriter writer, IXmlPersistenceContext persistenceContext)
        {
            if (Activity != null)
            {
                writer.WriteStartElement("Activity", XmlNamespace);
                XmlPersist.SaveObject(writer, Activity, persistenceContext);

                writer.WriteEndElement();
            }

        }
        

        protected override void LoadContent(System.Xml.XPath.XPathNavigator itemNode, IXmlPersistenceContext persistenceContext)
        {
            // The "al" prefix must be registered on the shared NamespaceManager before the XPath
            // query below uses it.
            persistenceContext.NamespaceManager.AddNamespace("al", "clr-namespace:Allegro.TaskExecution");

            System.Xml.XPath.XPathNavigator activityNode = itemNode.SelectSingleNode("al:Activity", persistenceContext.NamespaceManager);

            if (activityNode != null)
            {
                // MoveToFirstChild moves this navigator in place onto the element written inside
                // Activity by SaveContent.
                activityNode.MoveToFirstChild();
                if (activityNode != null)
                {
                    Activity = XmlPersist.LoadObject<ITaskActivity>(activityNode);
                }
            }
        }
        #endregion

        #region Progress Notification
        /// <summary>
        /// This stays null until the first NotifyProgress, and null means no callbacks are
        /// registered.
        /// </summary>
        [NonSerialized, XmlIgnore]
        protected Dictionary<IExecutionContext, TaskExecutionProgressNotification> ProgressCallbacks;


        /// <summary>
        /// One callback is allowed per context; a second registration logs and throws
        /// ApplicationException.
        /// </summary>
        public virtual void NotifyProgress(TaskExecutionProgressNotification callback, IExecutionContext context)
        {
            if (ProgressCallbacks == null)
            {
                ProgressCallbacks = new Dictionary<IExecutionContext, TaskExecutionProgressNotification>();
            }

            if (!ProgressCallbacks.ContainsKey(context))
            {
                // Registering replaces the context's aggregator with a new, empty one, so progress
                // recorded earlier in that context is dropped.
                ProgressCallbacks.Add(context, callback);

                // Set our context's progress aggregator.
                context.ProgressAggregator = new ProgressAggregator();
            }
            else
            {
                string msg = "Unable to register duplicate callbacks for the same execution context";
                Log.Error(msg, this, LogEventTypes.FailureEvent);
                throw new ApplicationException(msg);
            }
        }

        /// <summary>
        /// Post progress updates to task execution completion callbacks registered for this atomic task
        /// </summary>
        /// <param name="context"></param>
        /// <param name="eventType"></param>
        /// <param name="progress"></param>
        /// <param name="message"></param>
        protected void PostEvent(IExecutionContext context, ProgressEventType eventType, double progress, string message)
        {
            if (ProgressCallbacks == null)
            {
                return;
            }

            foreach (TaskExecutionProgressNotification callback in ProgressCallbacks.Values)
            {
                // Every registered callback is called, whatever context it was registered for, and
                // each receives the context passed here.
                callback(this, context, eventType, progress, message);
            }
        }

        /// <summary>
        /// Post progress for activity that may be different from the task that is actually updating status (for example, since this
        /// task represents atomic activity PreProcess/PostProcess calls of parent tasks)
        /// </summary>
        /// <param name="originatingTask"></param>
        /// <param name="context"></param>
        /// <param name="eventType"></param>
        /// <param name="progress"></param>
        /// <param name="message"></param>
        protected void PostEvent(ITask originatingTask, IExecutionContext context, ProgressEventType eventType, double progress, string message)
        {
            if (ProgressCallbacks == null)
            {
                return;
            }

            foreach (TaskExecutionProgressNotification callback in ProgressCallbacks.Values)
            {
                // Callbacks see originatingTask as the sender rather than this task.
                callback(originatingTask, context, eventType, progress, message);
            }
        }


        #endregion





        public void DependsOn(ITask task)
        {
            // this task depends on the selected task to complete before it can complete

            if (!_dependsOn.Contains(task))
            {
                // Duplicates are ignored by Equals, so a task is waited on once however often it
                // is added.
                _dependsOn.Add(task);
            }
        }
        
        
     
        #region Task Data Methods
        // Provides variable implementation local to this task based on the current context
        // A task will retain the Task Context of its last execution - this is OK because a task object is only sent to execution once, it cannot be re-used
        [NonSerialized, XmlIgnore]
        IExecutionContext _taskVariables;

        public bool HasTaskVariable(string varName)
        {
            bool rv = false;
            // Without a task context, or with one that is not an ILocalContext, Has returns false,
            // Get returns null and Set does nothing.
            if (_taskVariables != null && _taskVariables is ILocalContext)
            {
                ILocalContext lContext = _taskVariables as ILocalContext;
                rv = lContext.HasLocalVariable(varName);
            }

            return rv;
        }

        public object GetTaskVariable(string varName)
        {
            object rv = null;
            if (_taskVariables != null && _taskVariables is ILocalContext)
            {
                ILocalContext lContext = _taskVariables as ILocalContext;
                rv = lContext.GetLocalVar(varName);
            }

            return rv;
        }


        public void SetTaskVariable(string varName, object value)
        {
            if (_taskVariables != null && _taskVariables is ILocalContext)
            {
                ILocalContext lContext = _taskVariables as ILocalContext;
                lContext.SetLocalVar(varName, value);
            }
        }
        

        [XmlIgnore]
        public IExecutionContext TaskContext { get { return _taskVariables; } set { _taskVariables = value; } }

        #endregion


        #region Static Methods

        // This methods makes sure that all tasks are run for each object in a list of inputs
        protected static void RunTask(object input)
        {
            // The input should be the very specialized TaskExecutionRecord object...
            TaskExecutionRecord record = input as TaskExecutionRecord;

            // Pull out the task from the record...
            ITask theTask = record.Task;

            // This takes object so it can serve as a thread or pool entry point. Failures are
            // logged and not rethrown, and the task is still marked Complete in its context.
            ITaskControl theTaskControl = theTask as ITaskControl;

            ITaskContextCoordination theContext = record.Context as ITaskContextCoordination;

            try
            {
                // Have the task execute in it's context...
                theTask.Execute(theContext);
            }
            catch (AbortedTaskExecutionException ex)
            {
                // log when a JobAbortRequest has been issued and the task has noticed and throw an exception
                string theTaskInformation = theTask.GetTaskInformation();
                
                string msg = string.Format("_RunTask - aborted task {0} on thread {1}. Task information: {2}. Exception message: {3}. Stack trace: {4}",
                    theTask.Name, Thread.CurrentThread.ManagedThreadId, theTaskInformation, ex.Message, ex.StackTrace);

                Console.WriteLine(msg);

                Log.Error(msg, theTaskControl, LogEventTypes.FailureEvent);

                // Now, clean 
                theContext.Complete(theTask);
            }
            catch (Exception ex)
            {
                string theTaskInformation = theTask.GetTaskInformation();

                string msg = string.Format("_RunTask - exception in task {0} on thread {1}. Task information: {2}. Exception message: {3}. Stack trace: {4}",
                    theTask.Name, Thread.CurrentThread.ManagedThreadId, theTaskInformation, ex.Message, ex.StackTrace);

                Console.WriteLine(msg);
                
                Log.Error(msg, theTaskControl, LogEventTypes.FailureEvent);

                theContext.Complete(theTask);
            }
        }

        protected static void RunTaskBatch(object input)
        {
            TaskExecutionBatch batch = input as TaskExecutionBatch;

            ITask theTask = batch.Task;

            ITaskControl theTaskControl = theTask as ITaskControl;

            ITaskContextCoordination theContext = batch.Context as ITaskContextCoordination;

            try
            {
                // Have the task execute in its context...
                foreach (var item in batch.Items)
                {
                    // The same task runs once per item, with the item stored in the context under
                    // ItemVarName first. An exception stops the remaining items.
                    theContext[batch.ItemVarName] = item;
                    theTask.Execute(theContext);

                    if (theTask is Task)
                    {
                        (theTask as Task).CheckIfSuspendOrAbort(theContext);
                    }
                }
            }
            catch (AbortedTaskExecutionException ex)
            {
                // log when a JobAbortRequest has been issued and the task has noticed and throw an exception

                string msg = string.Format("_RunTask - aborted task {0} on thread {1}. Exception message: {2}. Stack trace: {3}",
                    theTask.Name, Thread.CurrentThread.ManagedThreadId, ex.Message, ex.StackTrace);

                Console.WriteLine(msg);

                Log.Error(msg, theTaskControl, LogEventTypes.FailureEvent);

                // Now, clean 
                theContext.Complete(theTask);
            }
            catch (Exception ex)
            {
                string msg = string.Format("_RunTask - aborted task {0} on thread {1}. Exception message: {2}. Stack trace: {3}",
                    theTask.Name, Thread.CurrentThread.ManagedThreadId, ex.Message, ex.StackTrace);

                Console.WriteLine(msg);
                                
                Log.Error(msg, theTaskControl, LogEventTypes.FailureEvent);

                theContext.Complete(theTask);
            }

            // Inform those who care that this task has completed.
            batch.BatchCompletionEvent.Set();
        }

        public void CheckIfSuspendOrAbort(IExecutionContext context)
        {
            ITaskContextCoordination taskContextCoordination = context as ITaskContextCoordination;
            
            if (taskContextCoordination != null)
            {
                // Abort is checked before waiting on suspension, and not again after the wait
                // returns.
                taskContextCoordination.ExitIfJobIsAborted();

                taskContextCoordination.WaitIfJobIsSuspended();
            }
        }

        protected void BreakIfBreakpointSet(string breakpointName, IExecutionContext context)
        {
            // always *permit* break points -- if no actual breakpoints are set then the break won't happen
            // This is in contrast to context coordination based debugging where we don't add the hooks
            // unless we actually need them

            // if debugging not enabled then no need to even ask if we have action to take...
            if (context is ITaskExecutionControl)
            {
                ITaskExecutionControl taskExecutionControl = context as ITaskExecutionControl;

                // Whether to break is decided by the context, keyed by this task's Oid string and
                // the breakpoint name. The BreakPoints list is not consulted here.
                if (taskExecutionControl.BreakpointIsSet(Oid.ToString(), breakpointName))
                {
                    // Execution is suspended before BreakpointHit is posted. CheckForBreakpoint
                    // then blocks until the job resumes, and only after that is BreakpointResume
                    // posted.
                    taskExecutionControl.SuspendTaskExecution();
                    PostEvent(this, context, ProgressEventType.BreakpointHit, 0, "");
                    Console.WriteLine("Breakpoint {0} hit for task {1}", breakpointName, Oid);
                    CheckForBreakpoint(context);
                    Console.WriteLine("Task {0} continuing after break on breakpoint {1}", Oid, breakpointName);
                    PostEvent(this, context, ProgressEventType.BreakpointResume, 0, "");
                }
            }
        }

        protected void CheckForBreakpoint(IExecutionContext context)
        {
            ITaskContextCoordination taskContextCoordination = context as ITaskContextCoordination;

            if (taskContextCoordination != null)
            {
                taskContextCoordination.WaitIfJobIsSuspended();
            }
        }

        protected IExecutionContext GetTaskExecutionContext(object contextKey, IExecutionContext currentContext)
        {
            IExecutionContext context = null;

            // If the Context implements ITaskContextDerivation InterFace, derive and track execution contexts for the task...
            if (currentContext as ITaskContextDerivation != null)
            {
                ITaskContextDerivation theDerivingContext = currentContext as ITaskContextDerivation;

                // With no derived context under this key, or a context that does not derive, the
                // current context is used.
                if (theDerivingContext.DerivedTaskContexts.ContainsKey(contextKey))
                {
                    context = theDerivingContext.DerivedTaskContexts[contextKey];
                }
            }

            if (context == null)
            {
                // Use the current context if there is none keyed for this.
                context = currentContext;
            }

            return context;
        }

        protected IExecutionContext FindTaskExecutionContext(object contextKey, IExecutionContext currentContext)
        {
            IExecutionContext context = null;

            // If the Context implements ITaskContextDerivation InterFace, derive and track execution contexts for the task...
            if (currentContext as ITaskContextDerivation != null)
            {
                ITaskContextDerivation theDerivingContext = currentContext as ITaskContextDerivation;

                // Unlike GetTaskExecutionContext, a null result here is returned as is rather than
                // replaced by currentContext.
                context = theDerivingContext.FindTaskExecutionContext(contextKey);
            }
            else
            {
                // Use the current context if there is none keyed for this.
                context = currentContext;
            }

            return context;
        }
        #endregion
    }
}
