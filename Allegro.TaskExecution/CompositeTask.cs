using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Allegro.TaskExecution
{
    /// <summary>
    /// An abstract step that contains sub steps and affects the state of a task graph. Typically these
    /// are implementations evaluated within the context of a task pair (preprocessing and postprocessing) that may
    /// choose a different execution path or task context (hence the description combination controller). The task prior
    /// (preprocess) is considered part of this task and this task is not considered complete until the corresponding postprocess
    /// step is complete.
    /// </summary>
    public abstract class CompositeTask : Task, ICompositeTask
    {
        /// <summary>
        /// Holds long running task information
        /// </summary>
        public const string NumberOfCompletedChildTasks = "_nCompletedTasks_";

        [XmlIgnore]
        public PreProcessChildActivity PreProcessChildActivityDelegate { get; set; }

        [XmlIgnore]
        public PostProcessChildActivity PostProcessChildActivityDelegate { get; set; }        

        /// <summary>
        /// Created with this as parent, so every child added to the collection gets ParentTask set
        /// to this composite.
        /// </summary>
        private TaskCollection _tasks;

        /// <summary>
        /// For composite tasks
        /// </summary>

        #region Construction

        protected CompositeTask()
        {
            _tasks = new TaskCollection(this);
        }

        protected CompositeTask(string name)
            : base(name)
        {
            _tasks = new TaskCollection(this);
        }

        protected CompositeTask(PreProcessChildActivity preProcessChildActivityDelegate, PostProcessChildActivity postProcessChildActivityDelegate)
        {
            _tasks = new TaskCollection(this);
            PreProcessChildActivityDelegate = preProcessChildActivityDelegate;
            PostProcessChildActivityDelegate = postProcessChildActivityDelegate;
        }
        #endregion

        #region ICompositeContainer Implementation

        /// <summary>
        /// Returns the first child with that name, or null when none matches.
        /// </summary>
        [XmlIgnore] ITask ICompositeItem<ITask>.this[string name]
        {
            get
            {
                foreach (ITask t in _tasks)
                {
                    if (t.Name == name)
                    {
                        return t;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Only children deriving from Task carry an Oid. Other ITask implementations never match.
        /// </summary>
        [XmlIgnore] ITask ICompositeItem<ITask>.this[Guid oid]
        {
            get
            {
                foreach (ITask t in _tasks)
                {
                    Task task = t as Task;
                    if (task != null && task.Oid.Equals(oid))
                    {
                        return t;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The live list. Adding through it skips AddTask, so the child keeps the 1.0 default
        /// weight but is still reparented.
        /// </summary>
        public IList<ITask> Items
        {
            get { return _tasks; }
        }

        public ICompositeItem<ITask> Add(ITask item)
        {
            return AddTask(item);
        }
        #endregion Composite Task Implementation

        #region ICompositeTask

        public ICompositeTask AddTask(ITask item)
        {
            // Weight 1, the same value the collection assumes for unweighted tasks.
            return AddTask(item, 1);
        }

        /// <summary>
        /// Adding the same task twice lists it twice and overwrites its single weight. The
        /// ParentTask assignment repeats what the collection's InsertItem already did.
        /// </summary>
        public ICompositeTask AddTask(ITask item, double elapsedTimeEstimateInSeconds)
        {
            _tasks.Add(item, elapsedTimeEstimateInSeconds);
            item.ParentTask = this;
            return this;
        }

        public double GetEstimatedDuration(ITask childTask)
        {
            return _tasks.GetEstimatedDuration(childTask);
        }


        /// <summary>
        /// Removes only the first occurrence. An unknown task is ignored.
        /// </summary>
        public void Remove(ITask item)
        {
            if (_tasks.Contains(item))
            {
                _tasks.Remove(item);
            }
        }

        /// <summary>
        /// Removes only the first child with that name. No match is ignored.
        /// </summary>
        public void Remove(string name)
        {
            ITask task = null;
            foreach (ITask t in _tasks)
            {
                if (t.Name == name)
                {
                    task = t;
                    break;
                }
            }

            if (task != null)
            {
                _tasks.Remove(task);
            }
        }

        /// <summary>
        /// Needed so that we can sent iterated task collections to serialization
        /// </summary>
        public TaskCollection Tasks
        {
            get { return _tasks; }
            // Wraps the value in a new collection that reparents every task to this composite.
            // Weights survive only when value is a TaskCollection. A null value throws when
            // enumerated.
            set { _tasks = new TaskCollection(this, value); }
        }

        /// <summary>
        /// Used to sort tasks when we are displaying the child tasks across multiple task regions (e.g., ChildTaskListDisplay).
        /// </summary>
        protected IDictionary<ITask, double> TaskWeights
        {
            get { return _tasks.TaskWeights; }
        }

        #endregion

        #region Persistence Implementation

        /// <summary>
        /// Only IXmlPersist children are written, so other children are absent after LoadContent.
        /// Weights use invariant culture so they parse identically on any locale.
        /// </summary>
        protected override void SaveContent(XmlWriter writer, IXmlPersistenceContext persistenceContext)
        {
            base.SaveContent(writer, persistenceContext);

            writer.WriteStartElement("Tasks", XmlNamespace);

            foreach (ITask task in Tasks)
            {
                if (task is IXmlPersist)
                {
                    writer.WriteStartElement("Task", XmlNamespace);

                    double weight = GetEstimatedDuration(task);
                    writer.WriteAttributeString("weight", weight.ToString(CultureInfo.InvariantCulture));

                    IXmlPersist iTask = task as IXmlPersist;

                    iTask.Save(writer, persistenceContext);

                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        protected override void LoadContent(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext)
        {
            base.LoadContent(itemNode, persistenceContext);

            XmlNamespaceManager nsm = persistenceContext.NamespaceManager;

            // The al prefix must be mapped in the context's namespace manager, or no tasks are
            // found.
            XPathNavigator tasks = itemNode.SelectSingleNode("al:Tasks", nsm);

            if (tasks != null)
            {
                XPathNodeIterator iter = tasks.Select("al:Task", nsm);

                foreach (XPathNavigator itemIterator in iter)
                {
                    // Every Task element needs a weight in invariant format, or double.Parse
                    // throws and the load stops.
                    string weightAttribute = itemIterator.GetAttribute("weight", "");
                    itemIterator.MoveToFirstChild(); // get first element which should be a task
                    ITask task = XmlPersist.LoadObject<ITask>(itemIterator);
                    // Goes through AddTask, so each loaded child is reparented to this composite
                    // with its saved weight.
                    AddTask(task, double.Parse(weightAttribute, CultureInfo.InvariantCulture));
                }
            }
        }
        #endregion

        #region Progress

        /// <summary>
        /// Indicates progress provided by a child task
        /// </summary>
        /// <param name="task">some child of this task reporting progress</param>
        /// <param name="context">The specific execution context for which progress reports are being provided</param>
        /// <param name="eventType"></param>
        /// <param name="progress"></param>
        /// <param name="message"></param>
        internal void ProgressUpdate(ITask task, IExecutionContext context, ProgressEventType eventType, double progress, string message)
        {
            // a child task is updating us on progress, if we have registered callbacks, notify them
            PostEvent(task, context, eventType, progress, message);
        }

        /// <summary>
        /// Request notifications from child tasks that are executed in the context of this composite task
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="context">The specific execution context for which progress reports are being provided</param>
        public override void NotifyProgress(TaskExecutionProgressNotification callback, IExecutionContext context)
        {
            // First - do the base class work to register our callback
            base.NotifyProgress(callback, context);

            // Then, create a copy of our task list.
            // We do this because configuring progress aggregation may require the execution of
            // tasks that do work - so we can't lock the list while doing this (leads to blocking progress requests).
            List<ITask> tasks;
            lock (Tasks)
            {
                tasks = new List<ITask>(Tasks);
            }

            foreach (ITask task in tasks)
            {
                // Each child reports to ProgressUpdate, which reposts on this task, so events
                // climb one level per composite.
                task.NotifyProgress(ProgressUpdate, context);
            }
        }
        #endregion 
        
        #region Legacy Serializer for Orders with Tasks

        /// <summary>
        /// Reads the &lt;Tasks&gt; list that WriteXmlContent writes. Children go through AddTask,
        /// so each gets weight 1 and this composite as parent.
        /// </summary>
        protected override void ReadXmlContent(XmlReader reader)
        {
            reader.Read();

            base.ReadXmlContent(reader);

            if (reader.NodeType != XmlNodeType.EndElement)  // parameter children
            {
                // An empty <Tasks/> is consumed and the method returns with no children.
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                    return;
                }

                reader.ReadStartElement("Tasks");

                bool hasMoreTasks = reader.NodeType != XmlNodeType.EndElement;

                // Read all the tasks
                while (hasMoreTasks)
                {
                    // An unresolvable or non-ITask type is skipped instead of failing the whole
                    // load.
                    Type t = Type.GetType(reader.GetAttribute("Type"));
                    reader.Read();

                    if (t != null && typeof(ITask).IsAssignableFrom(t))
                    {
                        XmlSerializer ser = new XmlSerializer(t);
                        Object o = ser.Deserialize(reader);

                        if (o is ITask)
                        {
                            AddTask(o as ITask);
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }

                    // Closes the Task wrapper. MoveToContent then skips whitespace, so the test
                    // sees the next Task or </Tasks>.
                    reader.ReadEndElement();
                    hasMoreTasks = reader.MoveToContent() != XmlNodeType.EndElement;
                }

                reader.ReadEndElement();
            }
            else
            {
                reader.Skip();
            }
        }

        /// <summary>
        /// Weights are not written in this format, so they reset to 1 when read back.
        /// </summary>
        protected override void WriteXmlContent(XmlWriter writer)
        {
            base.WriteXmlContent(writer);

            // write the parameters
            writer.WriteStartElement("Tasks");


            foreach (ITask task in Tasks)
            {
                // An assembly-qualified name lets Type.GetType resolve the type from outside this
                // assembly on read.
                String taskType = task.GetType().AssemblyQualifiedName;

                writer.WriteStartElement("Task");
                writer.WriteAttributeString("Type", taskType);

                XmlSerializer ser = new XmlSerializer(task.GetType());
                ser.Serialize(writer, task);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
        #endregion






    }
}
