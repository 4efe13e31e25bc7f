/*
 * Code-behind for a file tree control where a right-button press selects the pressed tree item, so
 * selection follows the right click.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for FileExplorerView.xaml
    /// </summary>
    public partial class FileExplorerView : UserControl
    {
        public FileExplorerView()
        {
            InitializeComponent();
        }

        void TreeViewItemMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null)
            {
                // select the item that was right clicked on
                treeViewItem.IsSelected = true;
                // Marking the event handled stops it bubbling on to enclosing tree items, where
                // this handler would otherwise select the outer item instead.
                e.Handled = true;
            }
        }

        private void TreeView1_OnSelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            FileExplorerViewModel fmodel = DataContext as FileExplorerViewModel;

        }
    }
}
