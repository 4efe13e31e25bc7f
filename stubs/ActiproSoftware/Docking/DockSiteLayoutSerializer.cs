// Stand-in for Actipro's layout serializer (ActiproSoftware.Windows.Controls.Docking.Serialization): saves and restores
// the pane sizes and, per window key, the tool window's side, open state and tab order, and the selected tabs, as XML:
// <DockSiteLayout><Pane Side="Left" Size="250"/><ToolWindow Id="errorList" Side="Bottom" IsOpen="true" IsSelected="false"/>
// (IsOpen defaults to true, IsSelected to false)
// <DocumentWindow Id="startPage" IsSelected="true"/></DockSiteLayout>
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

namespace ActiproSoftware.Windows.Controls.Docking.Serialization
{
    public enum DockSiteSerializationBehavior
    {
        ToolWindowsOnly,
        All
    }

    /// <summary>
    /// This stub records only the four pane sizes and, for each keyed window, its side, open state,
    /// tab order and selection. Actipro's serializer also records floating, auto-hide and nested
    /// split layouts, which this stub's DockSite has no counterpart for.
    /// </summary>
    public class DockSiteLayoutSerializer
    {
        private static readonly Dock[] Sides = { Dock.Left, Dock.Top, Dock.Right, Dock.Bottom };

        public DockSiteLayoutSerializer()
        {
            SerializationBehavior = DockSiteSerializationBehavior.ToolWindowsOnly;
            ToolWindowDeserializationBehavior = DockingWindowDeserializationBehavior.Discard;
        }

        /// <summary>All also writes the document windows (their tab order and selection).</summary>
        public DockSiteSerializationBehavior SerializationBehavior { get; set; }

        /// <summary>LazyLoad keeps the entries of tool windows not yet in the DockSite and applies them when they appear.</summary>
        public DockingWindowDeserializationBehavior ToolWindowDeserializationBehavior { get; set; }

        public void SaveToStream(Stream stream, DockSite dockSite)
        {
            var root = new XElement("DockSiteLayout", Sides.Select(x => new XElement("Pane", new XAttribute("Side", x), new XAttribute("Size", dockSite.GetPaneSize(x)))));
            foreach (var window in Sides.SelectMany(x => dockSite.GetPane(x).Items.Cast<ToolWindow>()).Concat(dockSite.ToolWindows.Where(x => !x.IsOpen).Cast<ToolWindow>()))
            {
                if (window.Key != null)
                {
                    root.Add(new XElement("ToolWindow", new XAttribute("Id", window.Key), new XAttribute("Side", window.DockSide),
                        new XAttribute("IsOpen", window.IsOpen), new XAttribute("IsSelected", window.IsSelected)));
                }
            }

            if (SerializationBehavior == DockSiteSerializationBehavior.All)
            {
                foreach (var window in dockSite.DocumentPane.Items.Cast<DockingWindow>().Where(x => x.Key != null))
                {
                    root.Add(new XElement("DocumentWindow", new XAttribute("Id", window.Key), new XAttribute("IsSelected", window.IsSelected)));
                }
            }

            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false }))
            {
                root.Save(writer);
            }
        }

        public void LoadFromStream(Stream stream, DockSite dockSite)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            var root = XDocument.Load(stream).Root;
            foreach (var entry in root.Elements("ToolWindow"))
            {
                var id = (string)entry.Attribute("Id");
                var side = (Dock)Enum.Parse(typeof(Dock), (string)entry.Attribute("Side"));
                var isOpen = (bool?)entry.Attribute("IsOpen") ?? true;
                var window = dockSite.ToolWindows[id] as ToolWindow;
                if (window == null)
                {
                    if (ToolWindowDeserializationBehavior == DockingWindowDeserializationBehavior.LazyLoad)
                    {
                        dockSite.PendingLayout[id] = Tuple.Create(side, isOpen);
                    }

                    continue;
                }

                // re-adding puts the window at the end of its pane, so the panes take the saved tab order
                dockSite.HideWindow(window);
                window.DockSide = side;
                if (isOpen)
                {
                    dockSite.OpenWindow(window);
                }
            }

            foreach (var entry in root.Elements("DocumentWindow"))
            {
                var window = dockSite.DocumentWindows[(string)entry.Attribute("Id")];
                if (window != null && window.IsOpen)
                {
                    dockSite.DocumentPane.Items.Remove(window);
                    dockSite.DocumentPane.Items.Add(window);
                }
            }

            foreach (var entry in root.Elements().Where(x => (bool?)x.Attribute("IsSelected") == true))
            {
                var window = (entry.Name == "ToolWindow" ? dockSite.ToolWindows : dockSite.DocumentWindows)[(string)entry.Attribute("Id")];
                if (window != null && window.IsOpen)
                {
                    window.IsSelected = true;
                }
            }

            foreach (var pane in root.Elements("Pane"))
            {
                dockSite.SetPaneSize((Dock)Enum.Parse(typeof(Dock), (string)pane.Attribute("Side")), (double)pane.Attribute("Size"));
            }
        }
    }
}
