/*
 * Repeats a child task while a condition holds, checking the condition before each pass. A single
 * child context is derived once, when supported, and reused by every pass, so values the child
 * leaves in it carry over. Each pass, including the last one that finds the condition false, runs
 * between BeforeExecute and AfterExecute of a composite activity. Only If and Do are persisted;
 * the Condition predicate exists only in memory.
 */
namespace Allegro.TaskExecution {
    using System;
    using System.Diagnostics;
    using System.Xml;
    using System.Xml.XPath;

    public class While : Task {
        public IExecutionCondition If { get; set; }
        public Predicate<IExecutionContext> Condition { get; set; }
        public ITask Do { get; set; }

        protected override void ExecuteTask(IExecutionContext context) {
            // Either If or Condition is enough, but Do is required; both are checked before the
            // context is touched.
            if (If == null && Condition == null) {
                string s = "While task has no condition";
                Log.Error(s, this, LogEventTypes.User);
                throw new ApplicationException(s);
            }
            if (Do == null) {
                string s = "While task has no Do task";
                Log.Error(s, this, LogEventTypes.User);
                throw new ApplicationException(s);
            }
            IExecutionContext ectx = GetTaskExecutionContext(this, context);
            ITaskContextDerivation contextDerivation = ectx as ITaskContextDerivation;
            IExecutionContext ictx = contextDerivation != null ? contextDerivation.New(Do) : ectx;

            bool doLoop = true;
            while (doLoop) {
                CheckIfSuspendOrAbort(ectx);

                // Activity is read again on each pass, so a change to it made during the loop
                // applies from the next pass.
                ICompositeTaskActivity activity = Activity as ICompositeTaskActivity;
                if (activity != null) {
                    activity.BeforeExecute(this, ectx);
                }

                ITask task = Do;
                // Conditions are ORed with If tried first. For example, a condition that is true
                // twice and then false gives two runs of Do but three BeforeExecute and
                // AfterExecute pairs.
                if ((If != null && If.IsTrue(ectx)) || (Condition != null && Condition(ectx))) {
                    if (task.Activity != null && activity != null) {
                        activity.PreProcessChildTask(this, task, ectx, ictx);
                    }

                    ITaskContextCoordination coordination = ictx as ITaskContextCoordination;
                    if (coordination != null) {
                        coordination.RegisterTaskInContext(task);
                    }

                    task.Execute(ictx);

                    if (task.Activity != null && activity != null) {
                        activity.PostProcessChildTask(this, task, ectx, ictx);
                    }

                    // coordination is non-null whenever ictx passes this test; Complete is called
                    // only for ITaskControl children, after every pass.
                    if (task is ITaskControl && ictx is ITaskContextCoordination) {
                        coordination.Complete(task);
                    }
                } else {
                    // A false condition is the only normal exit; an exception from a condition or
                    // from Do ends the pass without its AfterExecute.
                    doLoop = false;
                }

                if (activity != null) {
                    activity.AfterExecute(this, ectx);
                }
            }
        }

        protected override void SaveContent(XmlWriter writer, IXmlPersistenceContext persistenceContext) {
            base.SaveContent(writer, persistenceContext);
            if (If != null) {
                writer.WriteStartElement("If", XmlNamespace);
                XmlPersist.SaveObject(writer, If, persistenceContext);
                writer.WriteEndElement();
            }
            if (Do != null) {
                writer.WriteStartElement("Do", XmlNamespace);
                XmlPersist.SaveObject(writer, Do, persistenceContext);
                writer.WriteEndElement();
            }
        }

        protected override void LoadContent(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext) {
            base.LoadContent(itemNode, persistenceContext);

            var ifNode = itemNode.SelectSingleNode("al:If", persistenceContext.NamespaceManager);
            if (ifNode != null) {
                ifNode.MoveToFirstChild();
                If = XmlPersist.LoadObject<IExecutionCondition>(ifNode, persistenceContext);
            }
            var doNode = itemNode.SelectSingleNode("al:Do", persistenceContext.NamespaceManager);
            if (doNode != null) {
                // Get task
                doNode.MoveToFirstChild();
                Do = XmlPersist.LoadObject<ITask>(doNode, persistenceContext);
            }
        }

        internal void ProgressUpdate(ITask task, IExecutionContext context, ProgressEventType eventType, double progress,
                                     string message) {
            PostEvent(task, context, eventType, progress, message);
        }

        /// <summary>
        /// Do reports progress to ProgressUpdate, which reposts it through this task's PostEvent;
        /// the caller's callback goes only to the base class.
        /// </summary>
        public override void NotifyProgress(TaskExecutionProgressNotification callback, IExecutionContext context) {
            base.NotifyProgress(callback, context);
            if (Do != null) {
                Do.NotifyProgress(new TaskExecutionProgressNotification(ProgressUpdate), context);
            }
        }
    }
}
