// Stand-in for Actipro's docking windows (ActiproSoftware.Windows.Controls.Docking: DockingWindow, DocumentWindow,
// ToolWindow and the DockSite's window collections): each window is a tab in one of the DockSite's panes.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public enum DockingWindowDeserializationBehavior
    {
        Discard,
        LazyLoad
    }

    public class DockingWindowEventArgs : EventArgs
    {
        public DockingWindowEventArgs(DockingWindow window)
        {
            Window = window;
        }

        public DockingWindow Window { get; private set; }

        /// <summary>Set in a WindowClosing handler to keep the window open.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>A window of a DockSite: the tab header shows ImageSource, Title and a close button.</summary>
    public abstract class DockingWindow : TabItem
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DockingWindow));
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(DockingWindow));
        public static readonly DependencyProperty SerializationIdProperty = DependencyProperty.Register("SerializationId", typeof(string), typeof(DockingWindow));

        protected DockingWindow()
        {
            var image = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
            image.SetBinding(Image.SourceProperty, new Binding("ImageSource") { Source = this });
            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = this });
            var close = new Button { Content = "\u00D7", Padding = new Thickness(3, 0, 3, 0), Margin = new Thickness(4, 0, 0, 0), BorderThickness = new Thickness(0), Background = Brushes.Transparent, Focusable = false };
            close.Click += (s, e) => Close();
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(image);
            header.Children.Add(title);
            header.Children.Add(close);
            Header = header;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>The key of the window in DockSite.DocumentWindows/ToolWindows and in saved layouts (falls back to Name).</summary>
        public string SerializationId
        {
            get { return (string)GetValue(SerializationIdProperty); }
            set { SetValue(SerializationIdProperty, value); }
        }

        public DockSite DockSite { get; internal set; }

        /// <summary>True while the window is shown in a pane.</summary>
        public bool IsOpen { get; internal set; }

        /// <summary>The DockSite items-source item this window was made for (null if none).</summary>
        public object Item { get; internal set; }

        internal string Key
        {
            get { return string.IsNullOrEmpty(SerializationId) ? Name : SerializationId; }
        }

        /// <summary>Opens the window if closed, brings its tab to the front and makes it the active window.</summary>
        public void Activate()
        {
            if (DockSite != null)
            {
                DockSite.ActivateWindow(this);
            }
        }

        /// <summary>Raises DockSite.WindowClosing; unless cancelled, a document is closed and a tool window hidden.</summary>
        public void Close()
        {
            if (DockSite != null)
            {
                DockSite.CloseWindow(this);
            }
        }
    }

    public class DocumentWindow : DockingWindow
    {
    }

    public class ToolWindow : DockingWindow
    {
        public ToolWindow()
        {
            DockSide = Dock.Right;
        }

        /// <summary>The pane (Left, Top, Right, Bottom) the tool window is shown in.</summary>
        internal Dock DockSide { get; set; }
    }

    public class DockingWindowCollection : ReadOnlyObservableCollection<DockingWindow>
    {
        internal DockingWindowCollection()
            : base(new ObservableCollection<DockingWindow>())
        {
        }

        /// <summary>The window whose SerializationId (or Name) is key, or null.</summary>
        public DockingWindow this[string key]
        {
            get { return this.FirstOrDefault(x => x.Key == key); }
        }

        public bool Contains(string key)
        {
            return this[key] != null;
        }

        internal void Add(DockingWindow window)
        {
            Items.Add(window);
        }

        internal void Remove(DockingWindow window)
        {
            Items.Remove(window);
        }
    }
}
