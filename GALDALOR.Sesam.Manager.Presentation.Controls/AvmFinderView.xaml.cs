/*
 * Code-behind for a user control whose one piece of logic lets a double-click on a selected data
 * grid row accept and close the hosting window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for AvmFinderView.xaml
    /// </summary>
    public partial class AvmFinderView : UserControl
    {
        public AvmFinderView()
        {
            InitializeComponent();
        }

        private void OnDataGridRowDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            var dataGridRow = sender as DataGridRow;
            // A double-click on an unselected row, or when the control has no hosting window, does
            // nothing.
            if (dataGridRow != null && dataGridRow.IsSelected)
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.DialogResult = true;
                    window.Close();
                }
            }
        }
    }
}
