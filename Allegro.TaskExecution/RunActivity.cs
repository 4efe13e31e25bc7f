/*
 * Executes a single atomic activity, optionally gated by an If condition that is saved to and
 * loaded from XML.
 */
namespace Allegro.TaskExecution {
    using System;
    using System.Xml;
    using System.Xml.XPath;

    public class RunActivity : Task {

        public IExecutionCondition If { get; set; }

        public RunActivity() : base() { }
        /// <summary>
        /// ExecuteTask later requires this activity to be an IAtomicTaskActivity.
        /// </summary>
        public RunActivity(ITaskActivity activity) : base() { Activity = activity; }

        protected override void ExecuteTask(IExecutionContext context) {
            IExecutionContext ectx = GetTaskExecutionContext(this, context);
            // A false If returns quietly, before the suspend/abort check and before the activity
            // is consulted.
            if (If != null) {
                if (!If.IsTrue(ectx)) {
                    return;
                }
            }

            CheckIfSuspendOrAbort(ectx);

            IAtomicTaskActivity atomicActivity = Activity as IAtomicTaskActivity;
            // A null or non-atomic Activity throws ArgumentException, while an atomic one whose
            // CanExecute returns false is skipped without error.
            if (atomicActivity != null) {
                if (atomicActivity.CanExecute(ectx)) {
                    atomicActivity.Execute(this, ectx);
                }
            } else {
                string s = String.Format("Illegal context argument when executing BasicTask {0}", Name);
                Log.Error(s, this, LogEventTypes.User);
                throw new ArgumentException(s);
            }
        }

        protected override void SaveContent(XmlWriter writer, IXmlPersistenceContext persistenceContext) {
            base.SaveContent(writer, persistenceContext);

            if (If != null) {
                writer.WriteStartElement("If", XmlNamespace);
                XmlPersist.SaveObject(writer, If, persistenceContext);
                writer.WriteEndElement();
            }
        }
        protected override void LoadContent(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext) {
            base.LoadContent(itemNode, persistenceContext);
            // MoveToFirstChild steps into the wrapper written by SaveContent, so the wrapped
            // condition object is what gets loaded.
            var ifNode = itemNode.SelectSingleNode("al:If", persistenceContext.NamespaceManager);
            if (ifNode != null) {
                ifNode.MoveToFirstChild();
                If = XmlPersist.LoadObject<IExecutionCondition>(ifNode, persistenceContext);
            }
        }
    }
}
