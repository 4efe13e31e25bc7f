/*
 * Checks that Allegro task trees and values survive XmlPersist, and a list of Run the
 * XmlSerializer. Save writes an object to a string without XML declaration and Navigate points at
 * its root element for LoadObject, so saving the loaded object again can be compared text for text
 * with the first save.
 */
namespace GALDALOR.Sesam.Manager.Tests.Allegro
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.XPath;
    using global::Allegro.TaskExecution;
    using Xunit;

    public class PersistenceTests
    {
        [Fact]
        public void TaskTreeSurvivesSaveAndLoad()
        {
            var root = new Run("job") { InSequence = false };
            // The items mix an int, a double and a string, so the reload must keep each item's
            // type.
            root.AddTask(new ForEach { Name = "each", Var = "x", In = new List<object> { 1, 2.5, "s" }, Do = new Run("body") }, 2);
            root.AddTask(new While { Name = "loop", Do = new Conditional { Then = new Run("then"), Else = new Run("else") } }, 3);

            string xml = Save(root);
            var run = Assert.IsType<Run>(XmlPersist.LoadObject<ITask>(Navigate(xml)));

            // Saving the loaded tree must give the very same XML, so nothing written is lost or
            // changed on load.
            Assert.Equal(xml, Save(run));
            Assert.False(run.InSequence);
            Assert.Equal(root.Oid, run.Oid);
            // 3 is the duration weight passed to AddTask for the second child.
            Assert.Equal(3, run.GetEstimatedDuration(run.Tasks[1]));
            var each = Assert.IsType<ForEach>(run.Tasks[0]);
            // The loaded child must point back to the loaded root as its parent.
            Assert.Same(run, each.ParentTask);
            Assert.Equal(new object[] { 1, 2.5, "s" }, (IEnumerable<object>)each.In);
            Assert.Equal("else", Assert.IsType<Conditional>(((While)run.Tasks[1]).Do).Else.Name);
        }

        [Fact]
        public void BlobLargerThanOneBlockSurvivesSaveAndLoad()
        {
            // 30001 bytes from a Random with a fixed seed, so every run checks the same content.
            var bytes = new byte[30001];
            new Random(1).NextBytes(bytes);
            Assert.Equal(bytes, XmlPersist.LoadObject<Blob>(Navigate(Save(new Blob(bytes)))).ByteArray);
        }

        [Fact]
        public void CollectionHoldingATaskAndAListSurvivesSaveAndLoad()
        {
            var each = new ForEach { Var = "x", In = new List<object> { new Run("inner"), new List<object> { 1, "s" } }, Do = new Run("body") };
            // In holds a task and a nested list, so both kinds of element must round trip.
            var items = ((IEnumerable<object>)Assert.IsType<ForEach>(XmlPersist.LoadObject<ITask>(Navigate(Save(each)))).In).ToList();
            Assert.Equal("inner", Assert.IsType<Run>(items[0]).Name);
            Assert.Equal(new object[] { 1, "s" }, (IEnumerable<object>)items[1]);
        }

        [Fact]
        public void ListOfTaskTreesSurvivesTheXmlSerializer()
        {
            var a = new Run("a");
            a.AddTask(new Run("a1")).AddTask(new Run("a2"));
            var serializer = new XmlSerializer(typeof(List<Run>));
            var writer = new StringWriter();
            serializer.Serialize(writer, new List<Run> { new Run("b"), a });
            var runs = (List<Run>)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(new[] { "b", "a" }, runs.Select(r => r.Name));
            Assert.Equal(new[] { "a1", "a2" }, runs[1].Tasks.Select(t => t.Name));
        }

        private static string Save(object item)
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                XmlPersist.SaveObject(writer, item, new XmlPersistenceContext());
            }
            return sb.ToString();
        }

        private static XPathNavigator Navigate(string xml)
        {
            return new XPathDocument(new StringReader(xml)).CreateNavigator().SelectSingleNode("/*");
        }
    }
}
