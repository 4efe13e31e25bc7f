/*
 * Window code-behind that closes itself when an assigned SelectActivityViewModel raises
 * RequestClose. Any other DataContext leaves the window without that hook, and no Closing handler
 * is attached here.
 */
#region using

using System;
using System.Windows;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for SelectActivityView.xaml
    /// </summary>
    public partial class SelectActivityView : Window
    {
        public SelectActivityView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as SelectActivityViewModel;

            if (viewModel != null)
            {
                viewModel.RequestClose += ((object o1, EventArgs args1) =>
                {
                    this.Close();
                });
            }
        }

    }
}
