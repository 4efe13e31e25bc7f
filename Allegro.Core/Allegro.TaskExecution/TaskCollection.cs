/*
 * Holds an ordered list of tasks together with an estimated duration for each task, which defaults
 * to 1.0 when none was recorded. Every insertion, through Add, the + operator, the constructors or
 * ReadXml, runs through InsertItem, which points the task's ParentTask at this collection's
 * parent. RemoveItem also drops the removed task's duration. WriteXml and ReadXml round-trip the
 * tasks as Task elements tagged with their runtime type, but durations are not written, so tasks
 * read back report 1.0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Allegro.TaskExecution
{
    public class TaskCollection : Collection<ITask>, IXmlSerializable
    {
        private ITask _parentTask;
        /// <summary>
        /// Holds one entry per distinct task even when the list holds a task twice, so the list and
        /// this map can differ in size.
        /// </summary>
        private Dictionary<ITask, double> _weights;

        public TaskCollection()
        {
            _weights = new Dictionary<ITask, double>();
        }

        public TaskCollection(TaskCollection collection)
        {
            _weights = new Dictionary<ITask, double>();

            // The copy keeps the source's durations but has no parent, and because Add runs
            // InsertItem, each copied task's ParentTask becomes null; a task listed twice in the
            // source makes _weights.Add throw ArgumentException.
            foreach (ITask task in collection)
            {
                this.Add(task);
                this._weights.Add(task, collection.GetEstimatedDuration(task));
            }
        }

        public TaskCollection(ITask parent)
        {
            _parentTask = parent;
            _weights = new Dictionary<ITask, double>();
        }

        public TaskCollection(ITask parent, IEnumerable<ITask> tasks)
        {
            _parentTask = parent;
            _weights = new Dictionary<ITask, double>();

            // Only a TaskCollection source carries durations; any other sequence leaves every task
            // at the 1.0 default.
            if (tasks is TaskCollection)
            {
                TaskCollection tc = tasks as TaskCollection;

                if (tc != null)
                    foreach (ITask task in tc)
                    {
                        this._weights.Add(task, tc.GetEstimatedDuration(task));
                    }
            }

            foreach (ITask task in tasks)
            {
                task.ParentTask = _parentTask;
                this.Add(task);
            }
        }

        /// <summary>
        /// Mutates and returns the same instance, so c += t changes c in place and sets the task's
        /// duration to 1.0, overwriting any earlier value.
        /// </summary>
        public static TaskCollection operator +(TaskCollection c, ITask p)
        {
            c.Add(p, 1.0);
            return c;
        }

        /// <summary>
        /// Removes only the first occurrence, through RemoveItem, which drops the task's duration
        /// even if another occurrence remains.
        /// </summary>
        public static TaskCollection operator -(TaskCollection c, ITask p)
        {
            c.Remove(p);
            return c;
        }

        /// <summary>
        /// The resulting collection has no parent, so each task's ParentTask is set to null.
        /// </summary>
        public static implicit operator TaskCollection(ITask[] c)
        {
            return new TaskCollection(null, c);
        }

        [XmlIgnore]
        public Dictionary<ITask, double> TaskWeights
        {
            // Returns the live map, so changes made through it show up directly in
            // GetEstimatedDuration.
            get { return _weights; }
        }

        public void Add(ITask item, double estimatedDuration)
        {
            // Adding a task with 5.0 and then again with 2.0 lists it twice, and
            // GetEstimatedDuration returns 2.0.
            this.Add(item);

            if (this._weights.ContainsKey(item))
                this._weights[item] = estimatedDuration;
            else
                this._weights.Add(item, estimatedDuration);
        }

        /// <summary>
        /// This function can be used to return the WEIGHT of a task, namely the fraction of the total execution time
        /// that will be observed by pulling that individual task (and its subtasks) to completion.
        /// </summary>
        public double GetEstimatedDuration(ITask childTask)
        {
            // look at self to determine what the weight of the child task is
            if (_weights.ContainsKey(childTask))
                return _weights[childTask];

            // Stored values come back as recorded, not divided by any total.
            return 1.0;
        }

        protected override void SetItem(int index, ITask item)
        {
            // Indexer assignment comes here rather than to InsertItem, so the new task's
            // ParentTask is left unchanged and the replaced task's duration stays in the map.
            base.SetItem(index, item);

            if (!_weights.ContainsKey(item))
                _weights.Add(item, 1.0);
        }

        protected override void RemoveItem(int index)
        {
            // An out-of-range index is ignored instead of throwing; removing one of two
            // occurrences of a task still deletes its duration, so the other occurrence then
            // reports 1.0.
            if ((index >= 0) && (index < this.Count))
            {
                ITask item = this[index];
                base.RemoveItem(index);

                if (_weights.ContainsKey(item))
                    _weights.Remove(item);
            }
        }

        protected override void InsertItem(int index, ITask item)
        {
            item.ParentTask = _parentTask;
            base.InsertItem(index, item);
        }

        #region IXmlSerializable implementation
        
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // An empty element has no children and no end tag, so the reader steps past it and
            // stops.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();

            // The loop ends at the first node not named Task, where ReadEndElement then expects
            // the collection's end tag.
            while (reader.Name == "Task")
            {
                // The attribute holds the assembly-qualified name that WriteXml writes; a name
                // that does not resolve, or a type that is not an ITask, is skipped rather than
                // failing the read.
                Type type = Type.GetType(reader.GetAttribute("Type"));
                reader.Read();

                if (type != null && typeof(ITask).IsAssignableFrom(type))
                {
                    XmlSerializer serializer = new XmlSerializer(type);
                    Object task = serializer.Deserialize(reader);
                    // base.Add still runs InsertItem, so the task gets this collection's parent;
                    // its duration is not restored and reads as 1.0.
                    if (task is ITask) base.Add(task as ITask);
                }
                else
                {
                    reader.Skip();
                }
                reader.Read();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (ITask item in this)
            {
                writer.WriteStartElement("Task");
                writer.WriteAttributeString("Type", item.GetType().AssemblyQualifiedName);
                XmlSerializer serializer = new XmlSerializer(item.GetType());
                serializer.Serialize(writer,item);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
