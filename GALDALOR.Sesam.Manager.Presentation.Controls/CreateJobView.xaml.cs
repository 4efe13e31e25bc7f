/*
 * Code-behind for a user control that only loads its XAML in the constructor, so its layout and
 * behaviour come from that markup and its data context.
 */
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using System.Windows.Controls;
using System.Windows;
using GALDALOR.Commons.ObservableModel.Utilities;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for CreateJobView.xaml
    /// </summary>
    public partial class CreateJobView : UserControl
    {
         public CreateJobView()
        {
            InitializeComponent();
        }
    }
}
