using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for ActivitiesToolView.xaml
    /// </summary>
    public partial class ActivitiesToolView : UserControl
    {
        //An object for enabling starting a drag
        Point _startPoint;
        
        public ActivitiesToolView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Finds the ancestor of the specified type in a visual tree.
        /// </summary>
        /// <typeparam name="T">The type of the ancestor.</typeparam>
        /// <param name="current">The leaf node in a visual tree, from which to search upward.</param>
        /// <returns>Ancestor of passed node.</returns>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            // The search starts at the node itself, so a source that is already a T is returned.
            // It ends with null once the root is passed.
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// When selection changed of listbox, others will unselect its selections.
        /// </summary>
        /// <param name="sender">The caller listbox.</param>
        /// <param name="e"></param>
        private void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
                return;
            // Clearing the other lists below raises this event again with nothing added. Returning
            // here stops those clears from cascading back.
            if (e.AddedItems.Count == 0)
                return;
            var name = listBox.Name;

            // Only one of the four lists keeps a selection at a time. They are compared by Name,
            // so the names must be distinct.
            if (name != LbControlFlows.Name)
                LbControlFlows.SelectedIndex = -1;
            if (name != LbCustomApps.Name)
                LbCustomApps.SelectedIndex = -1;
            if (name != LbSesamApps.Name)
                LbSesamApps.SelectedIndex = -1;
            if (name != LbUserDefinedApps.Name)
                LbUserDefinedApps.SelectedIndex = -1;
        }
        
        /// <summary>
        /// Records drag start point.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the window (null) so that it can be compared with
            // positions read in PreviewMouseMove.
            _startPoint = e.GetPosition(null);
        }

        private void ListBoxPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Get the current mouse position.
            var mousePos = e.GetPosition(null);
            var diff = _startPoint - mousePos;

            // A drag starts only while the left button is held and the pointer has moved beyond
            // the system drag distance on either axis. A plain click therefore never starts one.
            if (e.LeftButton != MouseButtonState.Pressed) return;

            // Due to the drag starting logic move gesture by touch will lead to NOT swipe
            if (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance) return;

            // Get the dragged ListBox
            var listBox = sender as ListBox;
            if (listBox == null)
                return;

            if (e.OriginalSource as DependencyObject == null) return;

            // Finding the ancestor of type ListBoxItem 
            var listBoxItem = FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);
            if (listBoxItem == null)
                return;

            // Finding the data item that is represented by this container
            var item = listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem);
            if (item == null)
                return;

            // Initialize the drag & drop operation
            var dragData = new DataObject("SMTB_01", item);
            // The item travels under the format name "SMTB_01", and a drop target can read it only
            // by that exact name. DoDragDrop blocks until the drop completes or is cancelled.
            DragDrop.DoDragDrop(listBoxItem, dragData, DragDropEffects.Move);
        }
    }
}
