/*
 * Finder model listing the applications from the application service, minus those named in the
 * supported Sesam list, filtered by a case-insensitive substring of the name. Each change of
 * FindText refreshes the collection view, which reruns the filter over every item.
 */
using System.Windows.Data;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GALDALOR.ApplicationVersionManager.Core;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class AvmFinderViewModel : ViewModelBase
    {
        private readonly ObservableCollection<Application> _applications;
        private readonly CollectionViewSource _applicationsViewSource = new CollectionViewSource();
        private string _findText;
        private Application _selectedApplication;

        /// <summary>
        /// The filter is attached before the source and search text are set, so the first view
        /// already applies the initial text.
        /// </summary>
        public AvmFinderViewModel(ISesamApplicationService sesamApplicationService, string findText)
        {
            _applications = new ObservableCollection<Application>(sesamApplicationService.Applications.Where(x => !ApplicationNames.SupportedSesamApplications.Contains(x.Name)));
            _applicationsViewSource.Filter += FilterApplications;
            _applicationsViewSource.Source = _applications;
            FindText = findText;
        }

        public string FindText
        {
            get
            {
                return _findText;
            }
            set
            {
                if (SetValue(ref _findText, value, () => FindText))
                {
                    Applications.Refresh();
                }
            }
        }

        public ICollectionView Applications
        {
            get { return _applicationsViewSource.View; }
        }

        public Application SelectedApplication
        {
            get
            {
                return _selectedApplication;
            }
            set
            {
                SetValue(ref _selectedApplication, value, () => SelectedApplication);
            }
        }

        /// <summary>
        /// A null search text counts as empty and matches every name; e.g. abc accepts XABCY. Items
        /// that are not Application keep the default Accepted value.
        /// </summary>
        private void FilterApplications(object sender, FilterEventArgs e)
        {
            var item = e.Item as Application;
            if (item != null)
            {
                e.Accepted = item.Name.IndexOf(FindText ?? string.Empty, System.StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }
    }
}
