/*
 * Window code-behind that ties its lifetime to a ScriptEditorViewModel once it becomes the
 * DataContext. The view model's RequestClose event closes the window. Every close, whether the
 * view model requests it or the user starts it, first calls Closing(), which can stop the close by
 * returning false.
 */
#region using

using System;
using System.ComponentModel;
using System.Windows;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for ScriptEditorView.xaml
    /// </summary>
    public partial class ScriptEditorView : Window
    {
        public ScriptEditorView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ScriptEditorViewModel viewModel = e.NewValue as ScriptEditorViewModel;

            if (viewModel != null)
            {
                viewModel.RequestClose += ((object o1, EventArgs args1) =>
                {
                    this.Close();
                });

                this.Closing += (CancelEventHandler)((object o, CancelEventArgs args) =>
                {
                    args.Cancel = !viewModel.Closing();
                });
            }
        }

    }
}
