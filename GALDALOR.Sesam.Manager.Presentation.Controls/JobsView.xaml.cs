/*
 * Code-behind for the job list. Double-clicking a row asks JobsViewModel to open a job. On Loaded,
 * jobs are fetched only if the list is still empty.
 */
using System.Windows;
using System.Windows.Input;
using GALDALOR.Sesam.Manager.Model;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public partial class JobsView
	{
        public JobsView()
		{
			// Required to initialize variables
			InitializeComponent();

            // Attach events
            Loaded += JobsViewLoaded;
		}

        private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var jobsModelView = DataContext as JobsViewModel;
            if (jobsModelView != null)
                jobsModelView.OpenJob();

            e.Handled = true;
        }

        /// <summary>
        /// Loaded can fire again when the view is re-shown; the empty check keeps already loaded
        /// jobs instead of loading them twice.
        /// </summary>
        private void JobsViewLoaded(object sender, RoutedEventArgs e)
        {
            var jobsModelView = DataContext as JobsViewModel;
            if (jobsModelView != null && jobsModelView.JobItems.Count == 0)
                jobsModelView.LoadJobItems();
        }
	}
}
