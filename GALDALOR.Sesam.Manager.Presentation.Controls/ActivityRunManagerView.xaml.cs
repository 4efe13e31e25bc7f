using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    using Task = GALDALOR.Sesam.Manager.Model.Task;

    /// <summary>
    /// Interaction logic for ActivityRunManagerView.xaml
    /// </summary>
    public partial class ActivityRunManagerView
    {
        /// <summary>
        /// These format names must match those used by the drag sources. Activities arrive as
        /// ActivityViewModel instances, and held tasks arrive as Task.
        /// </summary>
        private const string DragActivityFormat = "SMTB_02";
        private const string DragHoldTaskFormat = "dragHoldTask";
        private const string DropAreaHighlightBrush = "DropAreaHighlightBrush";
        private const string RunAreaNormalBackground = "RunAreaNormalBackground";
        private const string SelectAreaNormalBackground = "SelectAreaNormalBackground";
        private const string HoldAreaNormalBackground = "HoldAreaNormalBackground";

        private readonly ITaskExecutionService _taskExecutionService;
        private readonly SolidColorBrush _dropAreaHighlightBrush;
        private readonly SolidColorBrush _runAreaNormalBackground;
        private readonly SolidColorBrush _selectAreaNormalBackground;
        private readonly SolidColorBrush _holdAreaNormalBackground;

        //An object for enabling starting a drag
        Point _startPoint;

        public ActivityRunManagerView()
        {
            InitializeComponent();

            // Brushes are looked up once, after InitializeComponent has loaded the XAML resources.
            // FindResource throws if a key is missing.
            _dropAreaHighlightBrush = (SolidColorBrush)this.FindResource(DropAreaHighlightBrush);
            _runAreaNormalBackground = (SolidColorBrush) this.FindResource(RunAreaNormalBackground);
            _selectAreaNormalBackground = (SolidColorBrush) this.FindResource(SelectAreaNormalBackground);
            _holdAreaNormalBackground = (SolidColorBrush) this.FindResource(HoldAreaNormalBackground);
            // ITaskExecutionService must be registered in the container before this view is
            // created.
            _taskExecutionService = ServiceContainer.Current.Resolve<ITaskExecutionService>();
        }

        /// <summary>
        /// Opens a modal dialog centred on the main window, and the call blocks until it closes. A
        /// null initialTask means the selection is not tied to a held task.
        /// </summary>
        private static void ShowSelectActivityView(CompositeActivity compositeActivity, Task initialTask = null)
        {
            var selectActivityView = new SelectActivityView
            {
                Width = 400,
                Height = 500,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = false
            };
            var viewModel = new SelectActivityViewModel(compositeActivity, initialTask);
            selectActivityView.DataContext = viewModel;
            selectActivityView.ShowDialog();
        }

        /// <summary>
        /// Finds the ancestor of the specified type in a visual tree.
        /// </summary>
        /// <typeparam name="T">The type of the ancestor.</typeparam>
        /// <param name="current">The leaf node in a visual tree, from which to search upward.</param>
        /// <returns>Ancestor of passed node.</returns>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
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
        /// Returns null when the data lacks the activity format or is not an ActivityViewModel.
        /// </summary>
        private static Activity GetDraggedActivity(DragEventArgs e)
        {
            Activity activity = null;
            if (e.Data.GetDataPresent(DragActivityFormat))
            {
                var obj = e.Data.GetData(DragActivityFormat);
                var dragedActivity = obj as ActivityViewModel;
                if (dragedActivity != null)
                {
                    activity = dragedActivity.Activity;
                }
            }
            return activity;
        }

        private static Task GetDraggedTask(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DragHoldTaskFormat))
            {
                var obj = e.Data.GetData(DragHoldTaskFormat);
                var task = obj as Task;
                return task;
            }
            return null;
        }

        /// <summary>
        /// Determines whether the dragged data can be dropped to run activity area.
        /// </summary>
        private static bool AcceptDataToRunArea(DragEventArgs e)
        {
            var activity = GetDraggedActivity(e);
            var task = GetDraggedTask(e);

            // The run area accepts any held task, and an activity only if it can run.
            return (activity != null && activity.CanRun()) || task != null;
        }

        /// <summary>
        /// Determines whether the dragged data can be dropped to select activity area.
        /// </summary>
        private static bool AcceptDataToSelectArea(DragEventArgs e)
        {
            bool accepted = false;
            var activity = GetDraggedActivity(e);
            if (activity != null)
            {
                // The select area accepts only composite activities: a runnable one dragged in, or
                // a held task whose owner is composite and active.
                accepted = (activity is CompositeActivity && activity.CanRun());
            }
            else
            {
                var holdActivity = GetDraggedTask(e);
                if (holdActivity != null)
                {
                    accepted = (holdActivity.Owner is CompositeActivity && holdActivity.Owner.IsActive);
                }
            }
            return accepted;
        }

        private static bool AcceptDataToHoldArea(DragEventArgs e)
        {
            var activity = GetDraggedActivity(e);
            return activity != null && activity.CanRun();
        }

        /// <summary>
        /// The drag enter event handler of run activity area.
        /// </summary>
        private void PreviewDragEnterRunArea(object sender, DragEventArgs e)
        {
            if (AcceptDataToRunArea(e))
            {
                RunArea.Background = _dropAreaHighlightBrush;
            }
            // Marking the preview event handled keeps child elements from acting on the drag.
            e.Handled = true;
        }

        /// <summary>
        /// The drag over event handler of run activity area.
        /// </summary>
        private void PreviewDragOverRunArea(object sender, DragEventArgs e)
        {
            // DragDropEffects.None shows the no-drop cursor and blocks the drop.
            e.Effects = AcceptDataToRunArea(e) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// The drag leave event handler of run activity area.
        /// </summary>
        private void PreviewDragLeaveRunArea(object sender, DragEventArgs e)
        {
            RunArea.Background = _runAreaNormalBackground;
        }

        /// <summary>
        /// The drop event handler of run activity area.
        /// </summary>
        private void OnDropToRunArea(object sender, DragEventArgs e)
        {
            // The background is reset here because a completed drop does not raise DragLeave.
            RunArea.Background = _runAreaNormalBackground;

            var task = GetDraggedTask(e);
            if (task != null)
            {
                // For a composite owner, only an explicit false from the run option dialog
                // cancels. The task then stays held and nothing runs.
                if (task.Owner is CompositeActivity && RunActivityHelper.ShowRunOptionDialog(task.Owner as CompositeActivity) == false)
                    return;

                // These values are read before DeleteTask so that they are still at hand once the
                // task has left the service.
                var activity = task.Owner;
                var executionData = task.ExecutionData;
                var comment = task.Description;

                // The held task is deleted before the activity runs with the task's execution data
                // and description. It therefore moves from held to running and does not appear
                // twice.
                _taskExecutionService.DeleteTask(task.Id);
                activity.RunInternal(true, executionData, comment);
            }
            else
            {
                var activity = GetDraggedActivity(e);
                if (activity != null)
                {
                    RunActivityHelper.Run(activity);
                }
            }
        }

        /// <summary>
        /// The drag enter event handler of select activity area.
        /// </summary>
        private void PreviewDragEnterSelectArea(object sender, DragEventArgs e)
        {
            if (AcceptDataToSelectArea(e))
            {
                SelectArea.Background = _dropAreaHighlightBrush;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The drag over event handler of select activity area.
        /// </summary>
        private void PreviewDragOverSelectArea(object sender, DragEventArgs e)
        {
            e.Effects = AcceptDataToSelectArea(e) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// The drag leave event handler of select activity area.
        /// </summary>
        private void PreviewDragLeaveSelectArea(object sender, DragEventArgs e)
        {
            SelectArea.Background = _selectAreaNormalBackground;
        }

        /// <summary>
        /// The drop event handler of select activity area.
        /// </summary>
        private void OnDropToSelectArea(object sender, DragEventArgs e)
        {
            // Reset for the same reason as the run area: drop does not raise DragLeave.
            SelectArea.Background = _selectAreaNormalBackground;
            var task = GetDraggedTask(e);
            if (task != null)
            {
                var owner = task.Owner as CompositeActivity;
                if (owner != null)
                {
                    ShowSelectActivityView(owner, task);
                }
            }
            else
            {
                var activity = GetDraggedActivity(e);
                var owner = activity as CompositeActivity;
                if (owner != null)
                {
                    ShowSelectActivityView(owner);
                }
            }
        }

        /// <summary>
        /// The drag enter event handler of hold activity area.
        /// </summary>
        private void PreviewDragEnterHoldArea(object sender, DragEventArgs e)
        {
            if (AcceptDataToHoldArea(e))
            {
                HoldArea.Background = _dropAreaHighlightBrush;
            }
        }

        /// <summary>
        /// The drag over event handler of hold activity area.
        /// </summary>
        private void PreviewDragOverHoldArea(object sender, DragEventArgs e)
        {
            e.Effects = AcceptDataToHoldArea(e) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// The drag leave event handler of hold activity area.
        /// </summary>
        private void PreviewDragLeaveHoldArea(object sender, DragEventArgs e)
        {
            HoldArea.Background = _holdAreaNormalBackground;
        }

        /// <summary>
        /// The drop event handler of hold activity area.
        /// </summary>
        private void OnDropToHoldArea(object sender, DragEventArgs e)
        {
            HoldArea.Background = _holdAreaNormalBackground;

            var activity = GetDraggedActivity(e);
            if (activity != null)
            {
                // Every property's Uid gets its own execution data. Duplicate Uids make
                // ToDictionary throw, and the dragged activity's own Uid must be among the keys.
                var propertiesMap = activity.GetAllActivityProperties(x => x.Uid)
                    .ToDictionary(x => x, x => new ActivityExecutionData(x));                
                // Command logging is switched on only for the dragged activity itself.
                propertiesMap[activity.Uid].IsLoggingCommands = true;
                // Dropping on the hold area creates a pending task instead of running the
                // activity.
                activity.CreatePendingTask(true, propertiesMap, null);
            }
        }

         private void TasksGrid_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        private void TasksGrid_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Get the current mouse position.
            var mousePos = e.GetPosition(null);
            var diff = _startPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Due to the drag starting logic move gesture by touch will lead to NOT swipe
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Get the dragged DataGridRow
                    var dataGridRow =
                        FindAncestor<DataGridRow>((DependencyObject) e.OriginalSource);
                    if (dataGridRow == null)
                        return;

                    // Finding the data item that is represented by this row
                    var task = TasksGrid.ItemContainerGenerator.ItemFromContainer((DependencyObject) dataGridRow) as Task;
                    
                    // Only pending tasks can be dragged out of the grid. Running and finished ones
                    // stay put.
                    if (task == null || task.Status != TaskStatus.Pending)
                        return;

                    // Initialize the drag & drop operation
                    var dragData = new DataObject(DragHoldTaskFormat, task);
                    DragDrop.DoDragDrop((DependencyObject) dataGridRow, dragData, DragDropEffects.Move);
                }
            }
        }

    }
}
