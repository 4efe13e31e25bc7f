/*
 * Runs a child task once for each item of a collection, binding the item to a named variable in
 * the execution context the child receives. ExecuteTask first resolves the In member into an
 * enumerable, then runs the child in one of three ways: inline one item at a time, one queued work
 * item per item, or items split into round-robin batches that are each run as one unit. Derived
 * per-item contexts come from the outer context when it implements ITaskContextDerivation. The
 * composite activity hooks are called around the whole run and around each child run. The Save and
 * Load overrides persist the flag, the variable, the collection and the child task as XML, and the
 * progress members forward child progress events through this task.
 */
namespace Allegro.TaskExecution {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// Composite task whose single child is repeated over the items produced by In.
    /// </summary>
    public class ForEach : Task {
        /// <summary>
        /// Backing field for Do, so the setter can attach this task as the child's parent.
        /// </summary>
        private ITask _doTask;
        public bool InSequence { get; set; }
        public string Var { get; set; }
        public object In { get; set; }

        public ITask Do {
            get { return _doTask; }
            // A null value is ignored, so Do cannot be cleared by assigning null once it is set;
            // each non-null value gets this task as its ParentTask.
            set {
                if (value != null) {
                    _doTask = value;
                    _doTask.ParentTask = this;
                }
            }
        }

        /// <summary>
        /// Defaults give sequential execution, no batching, four batches per core when batching is
        /// on, and clearing of derived contexts after the run.
        /// </summary>
        public ForEach() {
            InSequence = true;
            OptimizeWorkload = false;
            NumberOfThreadsScheduledPerCore = 4;
            ClearChildContextsWhenComplete = true;
        }

        /// <summary>
        /// Only used when InSequence is false; selects the batched path instead of one work item
        /// per item.
        /// </summary>
        public bool OptimizeWorkload { get; set; }
        /// <summary>
        /// Multiplied by Environment.ProcessorCount to get the number of batches.
        /// </summary>
        public int NumberOfThreadsScheduledPerCore { get; set; }
        /// <summary>
        /// All three modes bind each item under Var, and the parallel modes block until their
        /// queued work finishes before the contexts are cleared and AfterExecute runs.
        /// </summary>
        protected override void ExecuteTask(IExecutionContext outerContext) {
            // ensure variable name is valid and set
            _VerifyTask();

            IExecutionContext ectx = GetTaskExecutionContext(this, outerContext);
            ICompositeTaskActivity activity = Activity as ICompositeTaskActivity;
            if (activity != null) {
                activity.BeforeExecute(this, ectx);
            }

            // Lets a suspend or abort take effect before anything is enumerated; the sequential
            // loop repeats this check after each item.
            CheckIfSuspendOrAbort(ectx);

            IEnumerable collection = null;

            // In may be a plain enumerable, an expression or either delegate type evaluated
            // against the context; any other type, or a result that is not enumerable, leaves
            // collection null.
            if (In is IEnumerable) {
                collection = In as IEnumerable;
            } else if (In is IContextExpression) {
                collection = ((IContextExpression)In).Evaluate(ectx) as IEnumerable;
            } else if (In is EnumerateInContext) {
                collection = ((EnumerateInContext)In)(ectx);
            } else if (In is ContextEvaluation) {
                collection = ((ContextEvaluation)In)(ectx) as IEnumerable;
            }

            if (collection == null) {
                string message = string.Format("ForEach task {0}: Unable to execute because the In member is unassigned", Name);
                Log.Error(message, this, LogEventTypes.User);
                throw new ApplicationException(message);
            }

            // When the context cannot derive children, every item shares ectx, so each item
            // overwrites the same Var entry and the parallel paths run inline on the calling
            // thread instead of queuing.
            ITaskContextDerivation contextDerivation = ectx as ITaskContextDerivation;

            if (InSequence) {
                foreach (Object o in collection) {
                    // A fresh context is derived per item from the item itself, so the child's
                    // writes for one item stay separate from the others.
                    IExecutionContext ictx = contextDerivation != null ? contextDerivation.New(o, Do) : ectx;
                    ictx[Var] = o;
                    if (activity != null && Do.Activity != null) {
                        activity.PreProcessChildTask(this, Do, ectx, ictx);
                    }

                    // Registering the child with the context before running it gives a
                    // coordinating context a record of the task to wait on.
                    ITaskContextCoordination coordination = ictx as ITaskContextCoordination;
                    if (coordination != null) {
                        coordination.RegisterTaskInContext(Do);
                    }

                    Do.Execute(ictx);
                    if (activity != null && Do.Activity != null) {
                        activity.PostProcessChildTask(this, Do, ectx, ictx);
                    }
                    CheckIfSuspendOrAbort(ectx);
                }
            } else {
                // Maps each item, or each batch list, to its context so that the wait loop can
                // find the context of every item that was queued.
                Dictionary<Object, IExecutionContext> objToContextMap = new Dictionary<Object, IExecutionContext>();
                if (!OptimizeWorkload) {
                    foreach (Object o in collection) {
                        IExecutionContext ictx = contextDerivation != null ? contextDerivation.New(o, Do) : ectx;

                        // Dictionary keys use the item's own equality, so two equal items count as
                        // duplicates; the later one is logged, printed and not run.
                        if (!objToContextMap.ContainsKey(o)) {
                            objToContextMap.Add(o, ictx);
                        } else {
                            string message = string.Format("Warning: ForEach task found duplicates of object {0} of type {1} in collection. Skipping duplicate entries ", o, o.GetType().FullName);
                            Log.Error(message, this, LogEventTypes.User);
                            Console.WriteLine(message);
                            continue;
                        }

                        ictx[Var] = o;
                        if (activity != null && Do.Activity != null) {
                            activity.PreProcessChildTask(this, Do, ectx, ictx);
                        }

                        ITaskContextCoordination coordination = ictx as ITaskContextCoordination;
                        if (coordination != null) {
                            coordination.RegisterTaskInContext(Do);
                        }

                        // Queuing happens only with derived contexts, since ictx is otherwise the
                        // shared outer context.
                        if (contextDerivation != null) {
                            ThreadPool.QueueUserWorkItem(Task.RunTask, new TaskExecutionRecord { Context = ictx, Task = Do });
                        } else {
                            Do.Execute(ictx);
                        }
                    }
                    // The second pass over the collection waits on each item's context in turn and
                    // then calls PostProcessChildTask, so the post-processing runs on this thread
                    // in collection order.
                    ITaskContextCoordination parentCoordination = ectx as ITaskContextCoordination;
                    if (parentCoordination != null || contextDerivation != null) {
                        ICompositeTaskActivity compositeActivity = Activity as ICompositeTaskActivity;

                        foreach (Object o in collection) {
                            ITaskContextCoordination cc = objToContextMap[o] as ITaskContextCoordination;
                            cc.WaitOnTaskCompletion(Do);
                            if (Do.Activity != null && compositeActivity != null) {
                                compositeActivity.PostProcessChildTask(this, Do, ectx, (IExecutionContext)cc);
                            }

                        }
                    }
                } else {
                    // For example, with 2 processors and the default of 4 per core there are 8
                    // batches.
                    int threadPoolSize = Environment.ProcessorCount * NumberOfThreadsScheduledPerCore;

                    // Create task execution batches, larger processor usage

                    List<Object>[] batches = new List<Object>[threadPoolSize];
                    for (int i = 0; i < threadPoolSize; i++) {
                        batches[i] = new List<Object>();
                    }

                    int batchStartOffset = 0;
                    // Items are dealt round robin: with 8 batches and 10 items, batches 0 and 1
                    // get two items each and the other six get one; with fewer items than batches,
                    // the remaining batches stay empty but still get a context and are run.
                    foreach (Object o in collection) {
                        batches[batchStartOffset % threadPoolSize].Add(o);
                        batchStartOffset++;
                    }

                    List<TaskExecutionBatch> execBatches = new List<TaskExecutionBatch>();
                    foreach (List<Object> singleObjectBatch in batches) {
                        // In this mode a context is derived per batch, keyed by the batch list
                        // rather than by an item.
                        IExecutionContext ictx = contextDerivation != null ? contextDerivation.New(singleObjectBatch, Do) : ectx;

                        if (!objToContextMap.ContainsKey(singleObjectBatch)) {
                            objToContextMap.Add(singleObjectBatch, ictx);
                        } else {
                            string message = string.Format("Warning: ForEach task found duplicates of object {0} of type {1} in collection. Skipping duplicate entries ", singleObjectBatch, singleObjectBatch.GetType().FullName);
                            Log.Error(message, this, LogEventTypes.User);
                            Console.WriteLine(message);
                            continue;
                        }

                        // The batch carries Var, so binding each item to the variable is left to
                        // RunTaskBatch.
                        TaskExecutionBatch batch = new TaskExecutionBatch {
                            Context = ictx,
                            Task = Do,
                            Items = singleObjectBatch,
                            ItemVarName = Var
                        };
                        // Without derived contexts the batches run one after another on this
                        // thread against the shared context.
                        if (contextDerivation != null) {
                            ThreadPool.QueueUserWorkItem(Task.RunTaskBatch, batch);
                        } else {
                            Task.RunTaskBatch(batch);
                        }
                        execBatches.Add(batch);
                    }
                    // Blocks until every batch has signalled its completion event, including
                    // batches that ran inline.
                    foreach (TaskExecutionBatch batch in execBatches) {
                        batch.BatchCompletionEvent.WaitOne();
                    }
                }
            }
            // Each derived child context is cleared after the run, including those made for
            // duplicates that were skipped.
            if (ClearChildContextsWhenComplete && contextDerivation != null) {
                foreach (IExecutionContext childContext in contextDerivation.DerivedTaskContexts.Values) {
                    childContext.Clear();
                }
                // The map is emptied only when it is a concrete Dictionary; for any other
                // IDictionary implementation only its contexts are cleared.
                if (contextDerivation.DerivedTaskContexts is Dictionary<Object, IExecutionContext>) {
                    ((Dictionary<Object, IExecutionContext>)contextDerivation.DerivedTaskContexts).Clear();
                }
            }
            // AfterExecute is not reached when the run throws, for example on a missing collection
            // or an abort.
            if (activity != null) {
                activity.AfterExecute(this, ectx);
            }
        }

        /// <summary>
        /// Fails fast, logging and throwing ApplicationException with the task's Oid when Var is
        /// null or empty, In is null or Do is null.
        /// </summary>
        private void _VerifyTask() {
            if (String.IsNullOrEmpty(Var)) {
                string message = String.Format(
                    "ForEach task {0} has no iteration variable specified", Oid);
                Log.Error(message, this, LogEventTypes.User);
                throw new ApplicationException(message);
            }
            if (In == null) {
                string message = String.Format("ForEach task {0} has no collection to iterate", Oid);
                Log.Error(message, this, LogEventTypes.User);
                throw new ApplicationException(message);
            }
            if (Do == null) {
                string message = String.Format(
                    "ForEach task {0} has no task to execute", Oid);
                Log.Error(message, this, LogEventTypes.User);
                throw new ApplicationException(message);
            }
        }

        /// <summary>
        /// Only the non-default value is written, so a sequential task has no sequential attribute
        /// at all.
        /// </summary>
        protected override void SaveAttributes(XmlWriter writer, IXmlPersistenceContext persistenceContext) {
            base.SaveAttributes(writer, persistenceContext);
            if (!InSequence)
                writer.WriteAttributeString("sequential", "false");
        }

        protected override void SaveContent(XmlWriter writer, IXmlPersistenceContext persistenceContext) {
            base.SaveContent(writer, persistenceContext);
            writer.WriteElementString("Var", XmlNamespace, Var);

            // Only In values that implement IXmlPersist or IEnumerable are serialized; for any
            // other value, such as a delegate or an expression, an empty In element is written.
            if (In != null) {
                writer.WriteStartElement("In", XmlNamespace);
                if (In is IXmlPersist) {
                    XmlPersist.SaveObject(writer, In, persistenceContext);
                } else if (In is IEnumerable) {
                    XmlPersist.SaveObject(writer, In, persistenceContext);
                }
                writer.WriteEndElement();
            }

            if (Do != null) {
                writer.WriteStartElement("Do", XmlNamespace);
                XmlPersist.SaveObject(writer, Do, persistenceContext);
                writer.WriteEndElement();
            }
        }

        protected override void LoadAttributes(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext) {
            base.LoadAttributes(itemNode, persistenceContext);
            string sequentialValue = itemNode.GetAttribute("sequential", "");
            // Only the exact string "false" selects parallel mode; an absent attribute or any
            // other value gives sequential.
            if (sequentialValue == "false") {
                InSequence = false;
            } else {
                InSequence = true;
            }
        }

        protected override void LoadContent(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext) {
            base.LoadContent(itemNode, persistenceContext);

            var node = itemNode.SelectSingleNode("al:Var", persistenceContext.NamespaceManager);
            if (node != null) {
                // Get var name
                Var = node.Value;
            }
            var inNode = itemNode.SelectSingleNode("al:In", persistenceContext.NamespaceManager);
            if (inNode != null) {
                // In is loaded from the first child of the In element only when that element has
                // no Collection child; otherwise In keeps its current value.
                XPathNavigator collectionNode = inNode.SelectSingleNode("Collection", persistenceContext.NamespaceManager);
                if (collectionNode == null) {
                    inNode.MoveToFirstChild();
                    In = XmlPersist.LoadObject<Object>(inNode, persistenceContext);
                }

            }
            var doNode = itemNode.SelectSingleNode("al:Do", persistenceContext.NamespaceManager);
            if (doNode != null) {
                // Get task
                doNode.MoveToFirstChild();
                // The Do setter then attaches the loaded task to this ForEach as its parent.
                Do = XmlPersist.LoadObject<ITask>(doNode, persistenceContext);
            }
        }

        /// <summary>
        /// Callback that the child is subscribed with, so each child progress event is posted again
        /// through this task's PostEvent.
        /// </summary>
        internal void ProgressUpdate(ITask task, IExecutionContext context, ProgressEventType eventType, double progress, string message) {
            PostEvent(task, context, eventType, progress, message);
        }

        public override void NotifyProgress(TaskExecutionProgressNotification callback, IExecutionContext context) {
            base.NotifyProgress(callback, context);
            if (Do != null) {
                // The child is subscribed with this task's ProgressUpdate rather than the caller's
                // callback, so its events reach the callback through this task's PostEvent.
                Do.NotifyProgress(new TaskExecutionProgressNotification(ProgressUpdate), context);
            }
        }
    }
}
