/*
 * Code-behind for a WPF view that edits a tree of activities. Mouse and keyboard gestures on the
 * tree become calls on ActivityViewModel and JobDesignerViewModel: select, delete, rename, expand,
 * and drag and drop. A drag carries an existing ActivityViewModel under "SMTB_02", which drop
 * handlers pass to static Move methods. Any object found under "SMTB_01" goes to the target's
 * Insert methods instead. After a drop, FocusSelectedItem refocuses the container that
 * OnItemSelected stored in seTree.Tag. Zoom is driven by the nested ZoomToTicksConverter, which
 * maps a 0–50 slider onto 25–400% and keeps the zoom combo box in step with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public partial class JobDesignerView : UserControl
    {
        /// <summary>
        /// Window-relative position of the last left-button press on the tree, set in the preview
        /// handler and compared on mouse move to detect a drag.
        /// </summary>
        private Point _startPoint;

        /// <summary>
        /// Owns the slider-to-percent mapping and the combo box bindings; ZoomFactor and
        /// fit-to-screen both go through it.
        /// </summary>
        private readonly ZoomToTicksConverter _zoomToTicksConverter;
        /// <summary>
        /// Scale multiplier, not a percent: slider 10 gives 0.15 * 100 + 25 = 40%, so 0.4.
        /// </summary>
        public double ZoomFactor => _zoomToTicksConverter.ZoomFactor;

        public JobDesignerView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, since the named slider and combo box are null
            // before it. The handler is attached afterwards, so the initial move to 100% inside
            // the converter's constructor does not fire ZoomSlider_OnValueChanged; at 100% no
            // transform is needed anyway.
            _zoomToTicksConverter = new ZoomToTicksConverter(this, ZoomSlider, ZoomPickerCombo);
            ZoomSlider.ValueChanged += ZoomSlider_OnValueChanged;
        }

        /// <summary>
        /// Right-click selects the item under the pointer, but only when it is bound to an
        /// ActivityViewModel. Marking the event handled keeps elements further along the route from
        /// acting on the same click.
        /// </summary>
        private void TreeViewItemMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem == null) return;

            if (!(treeViewItem.DataContext is ActivityViewModel)) return;

            treeViewItem.IsSelected = true;

            e.Handled = true;
        }

        private void TreeViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// A drag begins only while the left button is held and the pointer has moved past the
        /// system's minimum drag distance on either axis since the recorded press.
        /// </summary>
        private void TreeViewPreviewMouseMove(object sender, MouseEventArgs e)
        {
            Vector diff = _startPoint - e.GetPosition(null);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    if (!(sender is TreeView) || !(e.OriginalSource is DependencyObject))
                        return;

                    // No drag while any EditableTextBox is editing, so selecting text with the
                    // mouse inside a label editor does not start a move.
                    if (IsInEditingMode()) return;

                    // OriginalSource is usually an inner element of the item template; walk up to
                    // the owning TreeViewItem.
                    TreeViewItem treeViewItem = FindVisualNode<TreeViewItem>(e.OriginalSource as DependencyObject);
                    if (treeViewItem == null) return;

                    object data = treeViewItem.DataContext;
                    if (data == null)
                        return;
                    try
                    {

                        // "SMTB_02" is the format the drop handlers treat as a move of an existing
                        // ActivityViewModel.
                        var dragData = new DataObject("SMTB_02", data);
                        DragDrop.DoDragDrop(treeViewItem, dragData, DragDropEffects.Move);
                    }
                    catch (Exception x)
                    {
                        // Any exception from the drag is swallowed here; the message box is shown
                        // only when the view's DataContext is a JobDesignerViewModel.
                        var jobDesignerModelView = DataContext as JobDesignerViewModel;
                        if (jobDesignerModelView != null)
                            MessageBox.Show(x.Message, "Move Activity", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// Only the Delete key acts: the view model's selected item is deleted if it reports
        /// CanDelete.
        /// </summary>
        private void TreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
                return;

            var vm = DataContext as JobDesignerViewModel;
            if (vm == null)
                return;

            if (vm.SelectedItem != null && vm.SelectedItem.CanDelete())
                vm.SelectedItem.Delete();
        }

        /// <summary>
        /// Walks up the visual tree, starting with node itself, and returns the first element of
        /// type T; returns null when no ancestor matches.
        /// </summary>
        private static T FindVisualNode<T>(DependencyObject node) where T : DependencyObject
        {
            do
            {
                if (node is T)
                    return node as T;

                node = VisualTreeHelper.GetParent(node);
            } while (node != null);

            return default(T);
        }

        /// <summary>
        /// Only a double-click on a Label named "ItemLabel" starts a rename, and only if the item
        /// allows it. The event is marked handled for any sender.
        /// </summary>
        private void ItemLabelMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is Label)
            {
                var label = sender as Label;
                if (label.Name == "ItemLabel")
                {
                    var item = label.DataContext as ActivityViewModel;
                    if (item != null && item.CanRename())
                        item.Rename();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Drop that places the payload as the first child of the target item: InsertIntoFirst for
        /// "SMTB_01", MoveIntoFirst for "SMTB_02". When both formats are present, only "SMTB_01" is
        /// used.
        /// </summary>
        private void Border1Drop(object sender, DragEventArgs e)
        {
            Focus();

            if (e.Data.GetDataPresent("SMTB_01"))
            {
                object data = e.Data.GetData("SMTB_01");
                if (data == null)
                    return;

                var treeViewItem = FindVisualNode<TreeViewItem>(e.OriginalSource as DependencyObject);
                if (treeViewItem.DataContext is ActivityViewModel)
                {
                    var target = treeViewItem.DataContext as ActivityViewModel;
                    target.InsertIntoFirst(data);
                    FocusSelectedItem();
                }
            }
            else if (e.Data.GetDataPresent("SMTB_02"))
            {
                object data = e.Data.GetData("SMTB_02");
                if (data == null)
                    return;

                var validatedData = data as ActivityViewModel;
                if (validatedData == null)
                    return;

                var treeViewItem = FindVisualNode<TreeViewItem>(e.OriginalSource as DependencyObject);
                if (treeViewItem.DataContext is ActivityViewModel)
                {
                    var target = treeViewItem.DataContext as ActivityViewModel;
                    ActivityViewModel.MoveIntoFirst(validatedData, target);
                    FocusSelectedItem();
                }
            }
        }

        /// <summary>
        /// Same flow as Border1Drop, but the payload is placed directly after the target item
        /// (InsertAfter / MoveAfter).
        /// </summary>
        private void BorderDrop(object sender, DragEventArgs e)
        {
            Focus();

            if (e.Data.GetDataPresent("SMTB_01"))
            {
                object data = e.Data.GetData("SMTB_01");
                if (data == null)
                    return;

                var treeViewItem = FindVisualNode<TreeViewItem>(e.OriginalSource as DependencyObject);
                if (treeViewItem.DataContext is ActivityViewModel)
                {
                    var target = treeViewItem.DataContext as ActivityViewModel;
                    target.InsertAfter(data);
                    FocusSelectedItem();
                }
            }
            else if (e.Data.GetDataPresent("SMTB_02"))
            {
                object data = e.Data.GetData("SMTB_02");
                if (data == null)
                    return;

                var validatedData = data as ActivityViewModel;
                if (validatedData == null)
                    return;

                var treeViewItem = FindVisualNode<TreeViewItem>(e.OriginalSource as DependencyObject);
                if (treeViewItem.DataContext is ActivityViewModel)
                {
                    var target = treeViewItem.DataContext as ActivityViewModel;
                    ActivityViewModel.MoveAfter(validatedData, target);
                    FocusSelectedItem();
                }
            }
        }

        /// <summary>
        /// seTree.Tag holds the container recorded by OnItemSelected. It is focused only while the
        /// tree reports a selection, giving keyboard focus back to the tree after a drop.
        /// </summary>
        private void FocusSelectedItem()
        {
            if (seTree.SelectedItem != null)
            {
                var item = seTree.Tag as TreeViewItem;
                FocusHelper.Focus(item);
            }
        }

        /// <summary>
        /// Drop on the simple tree. A CompositeActivity target receives the payload as its last
        /// child; any other target gets it placed before itself. Unlike the other drop handlers,
        /// this one marks the event handled, including when neither format is present, but not on
        /// the early returns.
        /// </summary>
        private void SimpleTreeDrop(object sender, DragEventArgs e)
        {
            Focus();

            if (e.Data.GetDataPresent("SMTB_01"))
            {
                object data = e.Data.GetData("SMTB_01");
                if (data == null)
                    return;

                var treeViewItem = FindVisualNode<TreeViewItem>(e.OriginalSource as DependencyObject);
                // A drop outside any TreeViewItem yields null, and the null-conditional turns that
                // into a no-op.
                if (treeViewItem?.DataContext is ActivityViewModel)
                {
                    var validatedTarget = treeViewItem.DataContext as ActivityViewModel;
                    if (validatedTarget.Activity is CompositeActivity)
                    {
                        validatedTarget.InsertIntoLast(data);
                    }
                    else
                    {
                        validatedTarget.InsertBefore(data);
                    }

                    FocusSelectedItem();
                }
            }
            else if (e.Data.GetDataPresent("SMTB_02"))
            {
                object data = e.Data.GetData("SMTB_02");
                if (data == null)
                    return;

                var validatedData = data as ActivityViewModel;
                if (validatedData == null)
                    return;

                var treeViewItem = FindVisualNode<TreeViewItem>(e.OriginalSource as DependencyObject);
                if (treeViewItem == null || !(treeViewItem.DataContext is ActivityViewModel))
                    return;

                var validatedTarget = treeViewItem.DataContext as ActivityViewModel;
                if (validatedTarget.Activity is CompositeActivity)
                {
                    ActivityViewModel.MoveIntoLast(validatedData, validatedTarget);
                }
                else
                {
                    ActivityViewModel.MoveBefore(validatedData, validatedTarget);
                }

                FocusSelectedItem();
            }

            e.Handled = true;
        }

        /// <summary>
        /// The toggle's content must be a TextBlock, or the cast throws. The text "Flow Chart"
        /// selects "seTreeViewStyle"; any other text selects "seSimpleTreeViewStyle".
        /// </summary>
        private void ChangeViewStyle(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (button == null)
                return;

            var vm = DataContext as JobDesignerViewModel;
            if (vm == null)
                return;

            var textBlock = (TextBlock)button.Content;
            vm.JobViewStyleString = textBlock.Text == "Flow Chart" ? "seTreeViewStyle" : "seSimpleTreeViewStyle";
        }

        /// <summary>
        /// A left click on an activity's grid toggles that activity's expanded state.
        /// </summary>
        private void GridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is FrameworkElement))
                return;

            var grid = sender as FrameworkElement;
            if (!(grid.DataContext is ActivityViewModel))
                return;

            var vm = grid.DataContext as ActivityViewModel;
            vm.IsExpanded = !vm.IsExpanded;
        }

        /// <summary>
        /// When the rename TextBox becomes visible it takes focus with all text selected, so typing
        /// replaces the old name.
        /// </summary>
        private void ItemTextBoxIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                var box = sender as TextBox;
                if (box.Visibility == Visibility.Visible)
                {
                    box.Focus();
                    box.SelectAll();
                }
            }
        }

        #region Tree/List edit mode

        /// <summary>
        /// Scans the whole visual subtree of this view on each call; it is reached from mouse move
        /// only after the drag threshold is passed.
        /// </summary>
        private bool IsInEditingMode()
        {
            IEnumerable<EditableTextBox> editableTextboxList = FindChildren<EditableTextBox>(this);
            return editableTextboxList.Any(editableTextbox => editableTextbox.IsInEditingMode);
        }

        #endregion

        /// <summary>
        /// Lazy depth-first, pre-order search: each matching child is yielded before its own
        /// descendants. The search continues below matches, so nested matches are returned too.
        /// </summary>
        private static IEnumerable<T> FindChildren<T>(DependencyObject parent) where T : class
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);

            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    var childOfT = child as T;
                    if (childOfT != null)
                        yield return childOfT;

                    foreach (var item in FindChildren<T>(child)) yield return item;
                }
            }
        }

        /// <summary>
        /// At exactly 100% (within 0.0001), Display text formatting keeps glyphs pixel-snapped; any
        /// other scale uses Ideal, which scales smoothly. A LayoutTransform, rather than a render
        /// transform, makes layout and the scroll extent follow the scaled size.
        /// </summary>
        private void ZoomSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            TextOptions.SetTextFormattingMode(ScrollableContent, (Math.Abs(ZoomFactor - 1.0) < 0.0001) ? TextFormattingMode.Display : TextFormattingMode.Ideal);
            ScrollableContent.LayoutTransform = new ScaleTransform(ZoomFactor, ZoomFactor);
        }

        /// <summary>
        /// Ctrl+wheel zooms instead of scrolling. One notch (Delta 120) adds 1.2 slider units, so
        /// from 100% (slider ≈22.36) it reaches ≈23.56, about 108%. The slider clamps the value to
        /// its 0–50 range.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ZoomSlider.Value += e.Delta / 100.0;
                e.Handled = true;
            }
            else
            {
                base.OnPreviewMouseWheel(e);
            }
        }

        private void OnFitToScreenBtnClicked(object sender, RoutedEventArgs e)
        {
            _zoomToTicksConverter.FitToScreen();
            e.Handled = true;
        }

        /// <summary>
        /// OriginalSource of Selected is the item container that became selected; FocusSelectedItem
        /// reads it back from Tag.
        /// </summary>
        private void OnItemSelected(object sender, RoutedEventArgs e)
        {
            seTree.Tag = e.OriginalSource;
        }

        /// <summary>
        /// Left click on an ActivityTreeViewItem selects it and stops the event there.
        /// </summary>
        private void TreeViewItemOnClick(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = sender as ActivityTreeViewItem;
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                e.Handled = true;
            }
        }

        private void OnCopyAsImageMenuItemClicked(object sender, RoutedEventArgs e)
        {
            ScrollViewerContent.CopyToClipboard();
            e.Handled = true;
        }

        /// <summary>
        /// Converts the slider position to a percent string for the combo box, and typed or picked
        /// strings back to a slider position. The quadratic CalculateY/CalculateX pair does the
        /// mapping.
        /// </summary>
        private sealed class ZoomToTicksConverter : IValueConverter
        {
            private readonly IValueConverter _baseConverter;
            private readonly JobDesignerView _view;
            private readonly string _zoomFitToScreenLabel;

            internal double ZoomFactor
            {
                get { return CalculateY(_view.ZoomSlider.Value) / 100.0; }
            }

            /// <summary>
            /// Picks the largest zoom at which the whole content fits the viewport.
            /// ActualWidth/Height are the untransformed size. Example: viewport 800×600, content
            /// 1600×900 gives x = 50 and y ≈ 66.7, so 50%, clamped to 25–400, and the slider goes
            /// to CalculateX(50) ≈ 12.91. A zero content size with a nonzero viewport gives
            /// infinity, which the clamp turns into 400%.
            /// </summary>
            public void FitToScreen()
            {
                double x = _view.ScrollViewer.ViewportWidth / _view.ScrollableContent.ActualWidth * 100.0;
                double y = _view.ScrollViewer.ViewportHeight / _view.ScrollableContent.ActualHeight * 100.0;

                double fitValue = Math.Min(400.0, Math.Max(25.0, Math.Min(x, y)));

                _view.ZoomSlider.Value = CalculateX(fitValue);
            }

            /// <summary>
            /// 100% maps to slider √500 ≈ 22.36.
            /// </summary>
            public void ResetZoom()
            {
                _view.ZoomSlider.Value = CalculateX(100.0);
            }

            /// <summary>
            /// Slider value becomes a percent via CalculateY, then a string via the base converter
            /// (slider 20 gives "85%"). Non-double input or any failure returns Binding.DoNothing,
            /// leaving the combo box unchanged.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value != null && value is double)
                {
                    try
                    {
                        return _baseConverter.Convert(CalculateY((double)value), targetType, parameter, culture);
                    }
                    catch (Exception)
                    {
                    }
                }

                return Binding.DoNothing;
            }

            /// <summary>
            /// The fit-to-screen label uses the same fit computation as FitToScreen; any other text
            /// is parsed as a percent. Example: "200%" gives 200, then √(175 / 0.15) ≈ 34.16 on the
            /// slider.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                string zoom = value as string;
                if (!string.IsNullOrEmpty(zoom))
                {
                    try
                    {
                        double val;
                        if (Equals(_zoomFitToScreenLabel, zoom))
                        {
                            double x = _view.ScrollViewer.ViewportWidth / _view.ScrollableContent.ActualWidth * 100.0;
                            double y = _view.ScrollViewer.ViewportHeight / _view.ScrollableContent.ActualHeight * 100.0;
                            val = Math.Min(400.0, Math.Max(25.0, Math.Min(x, y)));
                        }
                        else
                        {
                            // Unparsable text throws inside the base converter and ends in the
                            // catch below, so the slider keeps its value.
                            val = (double)_baseConverter.ConvertBack(zoom, targetType, parameter, culture);
                        }
                        return CalculateX(val);
                    }
                    catch (Exception)
                    {
                        // eat exceptions: most likely conversion exceptions
                    }
                }

                return Binding.DoNothing;
            }

            /// <summary>
            /// Sets up the slider range and ticks, starts the slider at 100%, and fills the combo
            /// box presets. It then binds the combo's SelectedItem and Text to the slider Value
            /// through this converter; both properties bind two-way by default, so picking or
            /// typing moves the slider.
            /// </summary>
            internal ZoomToTicksConverter(JobDesignerView designer, Slider zoomSlider, ComboBox zoomPicker)
            {
                _view = designer;
                // Falls back to the English label when no "zoomFitToScreenLabel" resource is
                // found.
                _zoomFitToScreenLabel = _view.TryFindResource("zoomFitToScreenLabel") as string ?? "Fit to screen";
                _baseConverter = new CustomZoomPercentageConverter();

                // Ticks 0, 10, 20, 30, 40, 50 correspond to 25, 40, 85, 160, 265 and 400%.
                zoomSlider.Minimum = 0.0;
                zoomSlider.Maximum = 50.0;
                zoomSlider.Ticks = new DoubleCollection(new double[] { 0.0, 10.0, 20.0, 30.0, 40.0, 50.0 });

                // 100 is formatted to its percent string and parsed back through this converter's
                // ConvertBack, giving slider ≈22.36.
                zoomSlider.Value = (double)ConvertBack(_baseConverter.Convert(100.0, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture), typeof(double), null, System.Globalization.CultureInfo.InvariantCulture);

                // Preset strings are produced by the base converter, so they follow the current
                // culture's number format.
                zoomPicker.ItemsSource = new object[]
                {
                    _baseConverter.Convert(25.0, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture),
                    _baseConverter.Convert(50.0, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture),
                    _baseConverter.Convert(100.0, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture),
                    _baseConverter.Convert(200.0, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture),
                    _baseConverter.Convert(400.0, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture),
                };

                // bind selected item
                zoomPicker.SetBinding(Selector.SelectedItemProperty, new Binding()
                {
                    Source = zoomSlider,
                    Path = new PropertyPath(RangeBase.ValueProperty),
                    Converter = this
                });

                // bind text field
                zoomPicker.SetBinding(ComboBox.TextProperty, new Binding()
                {
                    Source = zoomSlider,
                    Path = new PropertyPath(RangeBase.ValueProperty),
                    Converter = this
                });

                // On leaving the combo box, its text is rewritten from the slider, replacing any
                // half-typed entry. Clearing it first forces a real change even when the text is
                // equal. The empty string converts back to Binding.DoNothing, so the slider is not
                // touched.
                _view.ZoomPickerCombo.LostFocus += (sender, e) =>
                {
                    string zoom = Convert(_view.ZoomSlider.Value, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture) as string;
                    if (zoom != null)
                    {
                        _view.ZoomPickerCombo.Text = string.Empty;
                        _view.ZoomPickerCombo.Text = zoom;
                    }
                };
            }

            /// <summary>
            /// X in [0%..50.0%], Y = f(x) = a * x^2 + b where b is in [25.0%..400.0%].
            /// 
            /// Conditions to fulfill for curve f(x):
            ///     f(0) = 25.0    => thus b = 25.0
            ///     f(50) = 400.0  => thus a = 0.15
            ///     
            /// From these conditions with select a function of type Y = a * x^2 + b:
            ///     f(x) = 0.15 * x ^ 2 + 25.0
            /// </summary>
            private static double CalculateY(double x)
            {
                // The curve gives fine steps at low zoom and coarse ones at high zoom: slider 0→10
                // adds 15%, while 40→50 adds 135%.
                return x * x * 0.15 + 25.0;
            }

            /// <summary>
            /// Y in [25.0%..400.0%], X = f(y) = SQRT((y - 25.0) / 0.15)
            /// 
            /// </summary>
            private static double CalculateX(double y)
            {
                // Inverse of CalculateY, defined only for y ≥ 25; smaller y makes the root's
                // argument negative and gives NaN. Example: y = 100 gives √500 ≈ 22.36.
                return Math.Sqrt((y - 25.0) / 0.15);
            }
        }

        /// <summary>
        /// Formats a number as a percent string and parses it back. Both directions use
        /// CurrentCulture whatever culture is passed in. Whole numbers get no decimals ("50%");
        /// others get two ("62.50%").
        /// </summary>
        private sealed class CustomZoomPercentageConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                object result = DependencyProperty.UnsetValue;
                if (value != null)
                {
                    // Throws for values that cannot convert to double; ZoomToTicksConverter
                    // catches this.
                    double percentageValue = System.Convert.ToDouble(value, System.Globalization.CultureInfo.CurrentCulture);
                    if (percentageValue == Math.Floor(percentageValue))                    
                        result = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}%", percentageValue.ToString("F0", System.Globalization.CultureInfo.CurrentCulture));
                    else
                        result = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}%", percentageValue.ToString("F2", System.Globalization.CultureInfo.CurrentCulture));
                }

                return result;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                object result = DependencyProperty.UnsetValue;
                if (value != null)
                {
                    // Every "%" is removed and surrounding whitespace trimmed before parsing; a
                    // parse failure throws FormatException to the caller.
                    string actualString = value.ToString().Replace("%", "").Trim();
                    result = System.Convert.ToDouble(actualString, System.Globalization.CultureInfo.CurrentCulture);
                }

                return result;
            }
        }
    }
}
