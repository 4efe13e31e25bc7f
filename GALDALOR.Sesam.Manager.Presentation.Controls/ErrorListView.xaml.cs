/*
 * Code-behind for a message grid: a right-button release walks up the visual tree from the clicked
 * element to its row, then gives that row's item to the view model as the selected message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GALDALOR.Sesam.Manager.Model;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for ErrorListView.xaml
    /// </summary>
    public partial class ErrorListView : UserControl
    {
        public ErrorListView()
        {
            InitializeComponent();
        }

        private void DataGridOnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as ErrorListViewModel;
            if (vm == null) return;

            var visualHit = (DependencyObject) e.OriginalSource;
            // OriginalSource is usually an inner visual, such as a cell's text, so climb parents
            // until a DataGridRow or the tree's root.
            while (visualHit != null && !(visualHit is DataGridRow))
                visualHit = VisualTreeHelper.GetParent(visualHit);

            // Reaching the root means no row was hit, for example on empty space, so the selection
            // is cleared.
            if (visualHit == null)
            {
                vm.SelectedMessageItem = null;
                return;
            }

            var dataGridRow = (DataGridRow) visualHit;
            vm.SelectedMessageItem = dataGridRow.DataContext as MessageItem;
        }
    }
}
