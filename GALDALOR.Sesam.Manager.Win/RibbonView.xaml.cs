/*
 * Hands the RibbonBar declared in XAML to whichever RibbonViewModel becomes the DataContext, so
 * the view model holds the live ribbon control.
 */
using System.Windows;
using System.Windows.Controls;

using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace GALDALOR.Sesam.Manager.Win
{
    /// <summary>
    /// Interaction logic for RibbonView.xaml
    /// </summary>
    public partial class RibbonView : UserControl
    {
        public RibbonView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Runs on every DataContext change. A null or non-ribbon new value is ignored.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue is RibbonViewModel viewModel)
                viewModel.Ribbon = RibbonBar;
        }
    }
}
