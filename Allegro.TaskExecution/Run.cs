/*
 * Runs a list of child tasks either one after another or all at once on the thread pool,
 * optionally gated by an If condition. ExecuteTask takes a snapshot of the children and derives a
 * context per child when possible. It applies pre-processing through the composite activity or the
 * pre-process delegate. It then either runs and post-processes each child in turn, or queues them
 * all and later waits for and post-processes them in list order. The sequential flag and If are
 * persisted to XML alongside what the base class saves.
 */
namespace Allegro.TaskExecution {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Xml;
    using System.Xml.XPath;
    using System.Xml.Serialization;


    public class Run : CompositeTask {
        public bool InSequence { get; set; }

        [XmlIgnore]
        public IExecutionCondition If { get; set; }

        /// <summary>
        /// Every constructor defaults to sequential execution; the params overload adds the given
        /// children in order.
        /// </summary>
        public Run() { InSequence = true; }
        public Run(string name) : base(name) { InSequence = true; }
        public Run(params ITask[] children) {
            InSequence = true;
            foreach (ITask child in children) {
                AddTask(child);
            }
        }
        public Run(PreProcessChildActivity preProcessChildActivityDelegate, PostProcessChildActivity postProcessChildActivityDelegate)
            : base(preProcessChildActivityDelegate, postProcessChildActivityDelegate) {
            InSequence = true;
        }

        protected override void ExecuteTask(IExecutionContext outerContext) {
            // An empty Run returns before evaluating If or calling any activity hook.
            int count = Tasks.Count;
            if (count == 0) {
                return;
            }

            IExecutionContext ectx = GetTaskExecutionContext(this, outerContext);

            if (If != null) {
                if (!If.IsTrue(ectx)) {
                    return;
                }
            }

            // The completed-children counter in the context is reset to 0 before any child starts.
            ectx[NumberOfCompletedChildTasks] = 0;

            CheckIfSuspendOrAbort(ectx);

            ICompositeTaskActivity compositeActivity = Activity as ICompositeTaskActivity;
            if (compositeActivity != null) {
                compositeActivity.BeforeExecute(this, ectx);
            }

            ITaskContextDerivation contextDerivation = ectx as ITaskContextDerivation;

            Dictionary<ITask, IExecutionContext> taskContextMap = new Dictionary<ITask, IExecutionContext>(Tasks.Count);
            // The children are copied while holding the Tasks lock, so the loops below work on a
            // fixed list even if Tasks changes during execution.
            Monitor.Enter(Tasks);
            List<ITask> tasks = new List<ITask>(Tasks);
            Monitor.Exit(Tasks);
            foreach (ITask task in tasks) {

                IExecutionContext ictx = contextDerivation != null ? contextDerivation.New(task) : ectx;
                taskContextMap.Add(task, ictx);

                // The composite activity takes precedence; the delegate is used only when the
                // child has no activity or this Run's activity is not composite.
                if (task.Activity != null && compositeActivity != null) {
                    compositeActivity.PreProcessChildTask(this, task, ectx, ictx);
                } else if (PreProcessChildActivityDelegate != null) {
                    PreProcessChildActivityDelegate(task, ectx, ictx);
                }

                ITaskContextCoordination coordination = ictx as ITaskContextCoordination;
                if (coordination != null) {
                    coordination.RegisterTaskInContext(task);
                }

                // In parallel mode each child is queued whether or not contexts are derived, so
                // without derivation every child runs in the shared context.
                if (!InSequence) {
                    TaskExecutionRecord record = new TaskExecutionRecord {
                        Context = ictx,
                        Task = task,
                    };
                    ThreadPool.QueueUserWorkItem(Task.RunTask, record);
                } else {
                    task.Execute(ictx);

                    if (task.Activity != null && compositeActivity != null) {
                        compositeActivity.PostProcessChildTask(this, task, ectx, taskContextMap[task]);
                    } else if (PostProcessChildActivityDelegate != null) {
                        PostProcessChildActivityDelegate(task, ectx, taskContextMap[task]);
                    }

                    // coordination is non-null here because ictx was tested for the interface.
                    // Complete is signalled only for ITaskControl children, and only in sequential
                    // mode.
                    if (task is ITaskControl && ictx is ITaskContextCoordination) {
                        coordination.Complete(task);
                    }
                    CheckIfSuspendOrAbort(ectx);
                }
            }

            // Children are waited on in list order and post-processed on this thread after each
            // wait. A child whose context lacks coordination is neither waited on nor
            // post-processed.
            if (!InSequence) {
                foreach (ITask task in tasks) {
                    ITaskContextCoordination coordination = taskContextMap[task] as ITaskContextCoordination;
                    if (coordination != null) {
                        coordination.WaitOnTaskCompletion(task);
                        if (task.Activity != null && compositeActivity != null) {
                            compositeActivity.PostProcessChildTask(this, task, ectx, taskContextMap[task]);
                        } else if (PostProcessChildActivityDelegate != null) {
                            PostProcessChildActivityDelegate(task, ectx, taskContextMap[task]);
                        }
                    }
                }
            }

            if (compositeActivity != null) {
                compositeActivity.AfterExecute(this, ectx);
            }
        }

        protected override void SaveAttributes(XmlWriter writer, IXmlPersistenceContext persistenceContext) {
            base.SaveAttributes(writer, persistenceContext);
            if (!InSequence)
                writer.WriteAttributeString("sequential", "false");
        }

        protected override void SaveContent(XmlWriter writer, IXmlPersistenceContext persistenceContext) {
            base.SaveContent(writer, persistenceContext);
            if (If != null) {
                writer.WriteStartElement("If", XmlNamespace);
                XmlPersist.SaveObject(writer, If, persistenceContext);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Only an explicit "false" changes InSequence; any other or absent value keeps the current
        /// setting, which the constructors set to true.
        /// </summary>
        protected override void LoadAttributes(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext) {
            base.LoadAttributes(itemNode, persistenceContext);
            string sequentialValue = itemNode.GetAttribute("sequential", "");
            if (sequentialValue == "false") {
                InSequence = false;
            }
        }

        protected override void LoadContent(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext) {
            base.LoadContent(itemNode, persistenceContext);

            var ifNode = itemNode.SelectSingleNode("al:If", persistenceContext.NamespaceManager);
            if (ifNode != null) {
                ifNode.MoveToFirstChild();
                If = XmlPersist.LoadObject<IExecutionCondition>(ifNode, persistenceContext);
            }
        }
    }
}
