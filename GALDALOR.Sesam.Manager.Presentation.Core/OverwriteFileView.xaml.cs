#region Using Directives

using System.Windows;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Interaction logic for OverwriteFileView.xaml
    /// </summary>
    public partial class OverwriteFileView : Window
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OverwriteFileView"/> class.
        /// </summary>
        public OverwriteFileView()
        {
            InitializeComponent();

            // Wired once for the window's lifetime, so each later data context is handled as well.
            DataContextChanged += OnDataContextChanged;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called when [data context changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Data contexts of any other type are ignored, and no close handler is attached for
            // them.
            var model = e.NewValue as OverwriteFileViewModel;

            if (model != null)
            {
                // A handler is added to every OverwriteFileViewModel assigned, and none is removed
                // from the previous model.
                model.RequestClose += (o1, args1) =>
                                          {
                                              Close();
                                          };
            }
        }

        #endregion
    }
}
