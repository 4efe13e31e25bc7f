#region Using Directives

using System.Windows;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Interaction logic for ProgressBarDialogView.xaml
    /// </summary>
    public partial class ProgressBarDialogView : Window
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressBarDialogView"/> class.
        /// </summary>
        public ProgressBarDialogView()
        {
            // No code-behind logic; the window relies on its XAML and on the data context set by
            // whoever creates it.
            InitializeComponent();
        }

        #endregion
    }
}
