// Stand-in for Actipro's DockSite (ActiproSoftware.Windows.Controls.Docking.DockSite): a document pane of tabs in the
// middle and four resizable tool panes around it. Windows are made for the items of DocumentItemsSource/ToolItemsSource
// (Content and DataContext = the item, then Document/ToolItemContainerStyle is applied) and follow the collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// Unlike Actipro's DockSite, this stub has exactly one document pane and four fixed tool
    /// panes, one per side. It has no floating windows, auto-hide or split tab groups, so a tool
    /// window can only be a tab in the pane of its DockSide.
    /// </summary>
    public class DockSite : Decorator
    {
        public static readonly DependencyProperty DocumentItemsSourceProperty = DependencyProperty.Register("DocumentItemsSource", typeof(IEnumerable), typeof(DockSite),
            new PropertyMetadata(null, (d, e) => ((DockSite)d).ItemsSourceChanged(false, e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ToolItemsSourceProperty = DependencyProperty.Register("ToolItemsSource", typeof(IEnumerable), typeof(DockSite),
            new PropertyMetadata(null, (d, e) => ((DockSite)d).ItemsSourceChanged(true, e.OldValue, e.NewValue)));
        public static readonly DependencyProperty DocumentItemContainerStyleProperty = DependencyProperty.Register("DocumentItemContainerStyle", typeof(Style), typeof(DockSite));
        public static readonly DependencyProperty ToolItemContainerStyleProperty = DependencyProperty.Register("ToolItemContainerStyle", typeof(Style), typeof(DockSite));

        private static readonly Dock[] Sides = { Dock.Left, Dock.Top, Dock.Right, Dock.Bottom };
        private readonly TabControl _documentPane = new TabControl();
        private readonly Dictionary<Dock, TabControl> _panes = new Dictionary<Dock, TabControl>();
        private readonly Dictionary<Dock, DefinitionBase> _paneDefinitions = new Dictionary<Dock, DefinitionBase>();
        private readonly Dictionary<Dock, GridSplitter> _splitters = new Dictionary<Dock, GridSplitter>();
        private readonly Dictionary<Dock, double> _paneSizes = new Dictionary<Dock, double> { { Dock.Left, 250 }, { Dock.Top, 150 }, { Dock.Right, 300 }, { Dock.Bottom, 200 } };
        private DockingWindow _primaryDocument;
        private DockingWindow _activeWindow;

        public DockSite()
        {
            DocumentWindows = new DockingWindowCollection();
            ToolWindows = new DockingWindowCollection();
            PendingLayout = new Dictionary<string, Tuple<Dock, bool>>();

            var outer = new Grid();
            var inner = new Grid();
            foreach (var side in Sides)
            {
                var horizontal = side == Dock.Left || side == Dock.Right;
                var grid = horizontal ? outer : inner;
                int index = side == Dock.Left || side == Dock.Top ? 0 : 4;
                int splitterIndex = index == 0 ? 1 : 3;
                var pane = new TabControl { TabStripPlacement = Dock.Bottom };
                pane.SelectionChanged += PaneSelectionChanged;
                pane.GotKeyboardFocus += PaneGotKeyboardFocus;
                var splitter = new GridSplitter { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, ResizeBehavior = GridResizeBehavior.PreviousAndNext };
                if (horizontal)
                {
                    splitter.Width = 4;
                    Grid.SetColumn(pane, index);
                    Grid.SetColumn(splitter, splitterIndex);
                }
                else
                {
                    splitter.Height = 4;
                    splitter.ResizeDirection = GridResizeDirection.Rows;
                    Grid.SetRow(pane, index);
                    Grid.SetRow(splitter, splitterIndex);
                }

                grid.Children.Add(pane);
                grid.Children.Add(splitter);
                _panes.Add(side, pane);
                _splitters.Add(side, splitter);
            }

            for (int i = 0; i < 5; i++)
            {
                var length = new GridLength(1, i == 2 ? GridUnitType.Star : GridUnitType.Auto);
                outer.ColumnDefinitions.Add(new ColumnDefinition { Width = length });
                inner.RowDefinitions.Add(new RowDefinition { Height = length });
            }

            _paneDefinitions.Add(Dock.Left, outer.ColumnDefinitions[0]);
            _paneDefinitions.Add(Dock.Right, outer.ColumnDefinitions[4]);
            _paneDefinitions.Add(Dock.Top, inner.RowDefinitions[0]);
            _paneDefinitions.Add(Dock.Bottom, inner.RowDefinitions[4]);

            _documentPane.SelectionChanged += PaneSelectionChanged;
            _documentPane.GotKeyboardFocus += PaneGotKeyboardFocus;
            Grid.SetRow(_documentPane, 2);
            inner.Children.Add(_documentPane);
            Grid.SetColumn(inner, 2);
            outer.Children.Add(inner);
            Child = outer;
            UpdatePanes();
        }

        /// <summary>Raised when a window becomes the active one (its tab selected or focus moved into it).</summary>
        public event EventHandler<DockingWindowEventArgs> WindowActivated;

        /// <summary>Raised by DockingWindow.Close (the tab's close button); set Cancel to keep the window.</summary>
        public event EventHandler<DockingWindowEventArgs> WindowClosing;

        /// <summary>Raised when the front document of the document pane changes (Window is null when none is left).</summary>
        public event EventHandler<DockingWindowEventArgs> PrimaryDocumentChanged;

        public IEnumerable DocumentItemsSource
        {
            get { return (IEnumerable)GetValue(DocumentItemsSourceProperty); }
            set { SetValue(DocumentItemsSourceProperty, value); }
        }

        public IEnumerable ToolItemsSource
        {
            get { return (IEnumerable)GetValue(ToolItemsSourceProperty); }
            set { SetValue(ToolItemsSourceProperty, value); }
        }

        public Style DocumentItemContainerStyle
        {
            get { return (Style)GetValue(DocumentItemContainerStyleProperty); }
            set { SetValue(DocumentItemContainerStyleProperty, value); }
        }

        public Style ToolItemContainerStyle
        {
            get { return (Style)GetValue(ToolItemContainerStyleProperty); }
            set { SetValue(ToolItemContainerStyleProperty, value); }
        }

        public DockingWindowCollection DocumentWindows { get; private set; }

        public DockingWindowCollection ToolWindows { get; private set; }

        /// <summary>Layout entries (side, open) read by a LazyLoad deserialization for tool windows that did not exist yet.</summary>
        internal Dictionary<string, Tuple<Dock, bool>> PendingLayout { get; private set; }

        internal TabControl DocumentPane
        {
            get { return _documentPane; }
        }

        internal TabControl GetPane(Dock side)
        {
            return _panes[side];
        }

        internal double GetPaneSize(Dock side)
        {
            var current = CurrentSize(side);
            if (_panes[side].Items.Count > 0 && current > 0)
            {
                _paneSizes[side] = current;
            }

            return _paneSizes[side];
        }

        internal void SetPaneSize(Dock side, double size)
        {
            _paneSizes[side] = size;
            UpdatePanes();
        }

        internal void ActivateWindow(DockingWindow window)
        {
            OpenWindow(window);
            PaneOf(window).SelectedItem = window;
            OnWindowActivated(window);
        }

        internal void CloseWindow(DockingWindow window)
        {
            var args = new DockingWindowEventArgs(window);
            if (WindowClosing != null)
            {
                WindowClosing(this, args);
            }

            if (args.Cancel)
            {
                return;
            }

            var source = (window is ToolWindow ? ToolItemsSource : DocumentItemsSource) as IList;
            if (window is ToolWindow)
            {
                HideWindow(window);
            }
            else if (window.Item != null && source != null && !source.IsReadOnly && !source.IsFixedSize && source.Contains(window.Item))
            {
                source.Remove(window.Item);
            }
            else
            {
                RemoveWindow(window);
            }
        }

        /// <summary>Shows the window in its pane (tool windows: the pane of DockSide).</summary>
        internal void OpenWindow(DockingWindow window)
        {
            if (window.IsOpen)
            {
                return;
            }

            PaneOf(window).Items.Add(window);
            window.IsOpen = true;
            UpdatePanes();
        }

        internal void HideWindow(DockingWindow window)
        {
            if (!window.IsOpen)
            {
                return;
            }

            GetPaneSize(((ToolWindow)window).DockSide);
            PaneOf(window).Items.Remove(window);
            window.IsOpen = false;
            UpdatePanes();
        }

        private TabControl PaneOf(DockingWindow window)
        {
            var tool = window as ToolWindow;
            return tool == null ? _documentPane : _panes[tool.DockSide];
        }

        private void ItemsSourceChanged(bool tools, object oldValue, object newValue)
        {
            var oldCollection = oldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= tools ? (NotifyCollectionChangedEventHandler)ToolItemsChanged : DocumentItemsChanged;
            }

            var newCollection = newValue as INotifyCollectionChanged;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += tools ? (NotifyCollectionChangedEventHandler)ToolItemsChanged : DocumentItemsChanged;
            }

            SyncWindows(tools);
        }

        private void ToolItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncWindows(true);
        }

        private void DocumentItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncWindows(false);
        }

        /// <summary>Removes the windows whose items left the source and makes windows for the new items.</summary>
        private void SyncWindows(bool tools)
        {
            var windows = tools ? ToolWindows : DocumentWindows;
            var source = tools ? ToolItemsSource : DocumentItemsSource;
            var items = source == null ? new List<object>() : source.Cast<object>().ToList();

            foreach (var window in windows.Where(x => x.Item != null && !items.Contains(x.Item)).ToList())
            {
                RemoveWindow(window);
            }

            foreach (var item in items.Where(x => windows.All(w => !Equals(w.Item, x))))
            {
                DockingWindow window = tools ? (DockingWindow)new ToolWindow() : new DocumentWindow();
                window.Item = item;
                window.DataContext = item;
                window.Content = new ContentControl { Content = item, Focusable = false };
                var style = tools ? ToolItemContainerStyle : DocumentItemContainerStyle;
                if (style != null)
                {
                    window.Style = style;
                }

                AddWindow(window);
            }
        }

        private void AddWindow(DockingWindow window)
        {
            window.DockSite = this;
            var tool = window as ToolWindow;
            Tuple<Dock, bool> pending;
            if (tool != null && window.Key != null && PendingLayout.TryGetValue(window.Key, out pending))
            {
                PendingLayout.Remove(window.Key);
                tool.DockSide = pending.Item1;
                ToolWindows.Add(window);
                if (pending.Item2)
                {
                    OpenWindow(window);
                }

                return;
            }

            (tool != null ? ToolWindows : DocumentWindows).Add(window);
            OpenWindow(window);
        }

        private void RemoveWindow(DockingWindow window)
        {
            if (window.IsOpen)
            {
                PaneOf(window).Items.Remove(window);
                window.IsOpen = false;
            }

            (window is ToolWindow ? ToolWindows : DocumentWindows).Remove(window);
            window.DockSite = null;
            if (_activeWindow == window)
            {
                _activeWindow = null;
            }

            UpdatePanes();
        }

        private void PaneSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != sender)
            {
                return;
            }

            var pane = (TabControl)sender;
            var window = pane.SelectedItem as DockingWindow;
            if (pane == _documentPane && window != _primaryDocument)
            {
                _primaryDocument = window;
                if (PrimaryDocumentChanged != null)
                {
                    PrimaryDocumentChanged(this, new DockingWindowEventArgs(window));
                }
            }

            if (window != null)
            {
                OnWindowActivated(window);
            }
        }

        private void PaneGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            var window = ((TabControl)sender).SelectedItem as DockingWindow;
            if (window != null)
            {
                OnWindowActivated(window);
            }
        }

        private void OnWindowActivated(DockingWindow window)
        {
            if (_activeWindow == window)
            {
                return;
            }

            _activeWindow = window;
            if (WindowActivated != null)
            {
                WindowActivated(this, new DockingWindowEventArgs(window));
            }
        }

        /// <summary>Collapses the empty tool panes and gives the others their sizes.</summary>
        private void UpdatePanes()
        {
            foreach (var side in Sides)
            {
                var visible = _panes[side].Items.Count > 0;
                var size = new GridLength(visible ? _paneSizes[side] : 0);
                var definition = _paneDefinitions[side];
                definition.SetValue(definition is ColumnDefinition ? ColumnDefinition.WidthProperty : RowDefinition.HeightProperty, size);
                _panes[side].Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                _splitters[side].Visibility = _panes[side].Visibility;
            }
        }

        private double CurrentSize(Dock side)
        {
            var column = _paneDefinitions[side] as ColumnDefinition;
            return column != null ? column.ActualWidth : ((RowDefinition)_paneDefinitions[side]).ActualHeight;
        }
    }
}
