/*
 * Chooses and runs one of two child tasks depending on a condition, and saves that structure to
 * XML. ExecuteTask checks that a condition and a Then task exist. It derives a child context when
 * the execution context supports it and runs the chosen branch between the composite activity's
 * pre- and post-processing hooks, with BeforeExecute and AfterExecute around the whole step.
 * SaveContent and LoadContent write and read If, Then and Else as wrapper elements; the Condition
 * predicate is not persisted. NotifyProgress sends progress from both branches through
 * ProgressUpdate, so this task reposts their events.
 */
namespace Allegro.TaskExecution {
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.XPath;
    using System.Diagnostics;


    public class Conditional : Task {
        public IExecutionCondition If { get; set; }
        public Predicate<IExecutionContext> Condition { get; set; }
        public ITask Then { get; set; }
        public ITask Else { get; set; }

        /// <summary>
        /// Either If or Condition is enough, but Then is required. Both checks throw before any
        /// context or activity hook is touched, so a misconfigured task never gets a BeforeExecute
        /// without its AfterExecute.
        /// </summary>
        protected override void ExecuteTask(IExecutionContext context) {
            if (If == null && Condition == null) {
                string s = "Conditional task has no condition";
                Log.Error(s, this, LogEventTypes.User);
                throw new ApplicationException(s);
            }
            if (Then == null) {
                string s = "Conditional task has no Then task";
                Log.Error(s, this, LogEventTypes.User);
                throw new ApplicationException(s);
            }
            IExecutionContext ectx = GetTaskExecutionContext(this, context);
            CheckIfSuspendOrAbort(ectx);

            // Activity is optional; when it is not composite, every hook call below is skipped.
            ICompositeTaskActivity activity = Activity as ICompositeTaskActivity;
            if (activity != null) {
                activity.BeforeExecute(this, ectx);
            }

            ITaskContextDerivation contextDerivation = ectx as ITaskContextDerivation;
            ITask task = null;
            // The two conditions are ORed with If tried first, so If false and Condition true
            // still selects Then. When both are false and there is no Else, task stays null and
            // only the activity hooks run.
            if ((If != null && If.IsTrue(ectx)) || (Condition != null && Condition(ectx))) {
                task = Then;
            } else if (Else != null) {
                task = Else;
            }

            if (task != null) {
                // The branch gets its own derived context when the context can derive one;
                // otherwise it shares this task's context and can read or overwrite its values.
                IExecutionContext ictx = contextDerivation != null ? contextDerivation.New(task) : ectx;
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

                // coordination is non-null here because ictx was tested for the same interface;
                // Complete is called only for tasks that implement ITaskControl.
                if (task is ITaskControl && ictx is ITaskContextCoordination) {
                    coordination.Complete(task);
                }
            }

            if (activity != null) {
                activity.AfterExecute(this, ectx);
            }
        }

        protected override void SaveContent(XmlWriter writer, IXmlPersistenceContext persistenceContext) {
            base.SaveContent(writer, persistenceContext);
            if (If != null) {
                writer.WriteStartElement("If", XmlNamespace);
                XmlPersist.SaveObject(writer, If, persistenceContext);
                writer.WriteEndElement();
            }
            if (Then != null) {
                writer.WriteStartElement("Then", XmlNamespace);
                XmlPersist.SaveObject(writer, Then, persistenceContext);
                writer.WriteEndElement();
            }
            if (Else != null) {
                writer.WriteStartElement("Else", XmlNamespace);
                XmlPersist.SaveObject(writer, Else, persistenceContext);
                writer.WriteEndElement();
            }
        }

        protected override void LoadContent(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext) {
            base.LoadContent(itemNode, persistenceContext);
            // MoveToFirstChild steps from the wrapper element to the persisted object inside it,
            // matching the wrappers written by SaveContent. A missing wrapper leaves the property
            // unchanged.
            XPathNavigator ifNavigator = itemNode.SelectSingleNode("al:If", persistenceContext.NamespaceManager);
            if (ifNavigator != null) {
                ifNavigator.MoveToFirstChild();
                If = XmlPersist.LoadObject<IExecutionCondition>(ifNavigator, persistenceContext);
            }
            XPathNavigator thenNavigator = itemNode.SelectSingleNode("al:Then", persistenceContext.NamespaceManager);
            if (thenNavigator != null) {
                thenNavigator.MoveToFirstChild();
                Then = XmlPersist.LoadObject<ITask>(thenNavigator, persistenceContext);
            }
            XPathNavigator elseNavigator = itemNode.SelectSingleNode("al:Else", persistenceContext.NamespaceManager);
            if (elseNavigator != null) {
                elseNavigator.MoveToFirstChild();
                Else = XmlPersist.LoadObject<ITask>(elseNavigator, persistenceContext);
            }
        }

        internal void ProgressUpdate(ITask task, IExecutionContext context, ProgressEventType eventType, double progress,
                                     string message) {
            PostEvent(task, context, eventType, progress, message);
        }

        /// <summary>
        /// The caller's callback is registered only with the base class, while both branches report
        /// to ProgressUpdate, which reposts their events through this task's PostEvent.
        /// </summary>
        public override void NotifyProgress(TaskExecutionProgressNotification callback, IExecutionContext context) {
            base.NotifyProgress(callback, context);
            if (Then != null) {
                Then.NotifyProgress(new TaskExecutionProgressNotification(ProgressUpdate), context);
            }
            if (Else != null) {
                Else.NotifyProgress(new TaskExecutionProgressNotification(ProgressUpdate), context);
            }
        }
    }
}
