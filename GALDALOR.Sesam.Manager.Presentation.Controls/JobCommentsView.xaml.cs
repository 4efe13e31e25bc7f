/*
 * Code-behind for a job comments user control that only loads its markup and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	/// <summary>
	/// Interaction logic for JobCommentsView.xaml
	/// </summary>
	public partial class JobCommentsView : UserControl
	{
		public JobCommentsView()
		{			
			InitializeComponent();
		}
	}
}
