/*
 * Shows the recent-jobs list and lets the user open, pin, delete or remove its entries. The list
 * is filled from the recent-jobs provider at construction and replaced in full whenever a
 * RecentJobsChangedMessage arrives. The commands call the provider, the job manager or the data
 * context and never edit RecentJobItems directly. Each collection change re-announces the two
 * separator flags, which are computed from the pin state of the listed jobs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GALDALOR.BRIX.Explorer;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;
using System.Collections.Specialized;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public class RecentJobsViewModel:ViewModelBase
	{
		private readonly IMessageBoxService _messageBoxService;
		private readonly IJobManager _jobManager;
		private readonly IEventAggregator _eventAggregator;
		private readonly IRecentJobsProvider _recentJobsProvider;
		private readonly IDataContext _dataContext;

		public RecentJobsViewModel(IMessageBoxService messageBoxService, IJobManager jobManager, IEventAggregator eventAggregator,
			IRecentJobsProvider recentJobsProvider, IDataContext dataContext)
		{
			_messageBoxService = messageBoxService;
			_jobManager = jobManager;
			_eventAggregator = eventAggregator;
			_recentJobsProvider = recentJobsProvider;
			_dataContext = dataContext;
			// Initial contents are taken once from the provider; after that, only
			// HandleRecentJobsChanged refreshes them.
			_recentJobItems = new ObservableRangeCollection<RecentJobItem>(_recentJobsProvider.FindRecentJobs());
			// Attached before any refresh, so every later replacement re-raises the separator
			// properties.
			_recentJobItems.CollectionChanged += RecentJobItemsCollectionChanged;
			PinJobCommand = new DelegateCommand<Guid>(PinRecentJob, CanPinRecentJob);
			OpenJobCommand = new DelegateCommand<string>(OpenRecentJob, CanOpenRecentJob);
			DeleteJobCommand = new DelegateCommand<Guid>(DeleteRecentJob, CanDeleteJob);
			RemoveFromRecentJobsCommand = new DelegateCommand<Guid>(RemoveFromRecentJobs);
			_eventAggregator.Subscribe<RecentJobsChangedMessage>(HandleRecentJobsChanged);
		}

		#region --- Commands ---

		public ICommand PinJobCommand { get; private set; }
		public ICommand OpenJobCommand { get; private set; }
		public ICommand DeleteJobCommand { get; private set; }
		public ICommand RemoveFromRecentJobsCommand { get; private set; }
		#endregion

		#region --- Observable Properties ---
		public bool ShowFirstPinnedJobSeparator
		{
			// True when any job is pinned and also for an empty list; false only when the list has
			// jobs and none of them is pinned.
			get { return RecentJobItems.Any(item => item.IsPinned) || !RecentJobItems.Any(); }
		}

		public bool ShowSecondPinnedJobSeparator
		{
			// True when at least one job is unpinned, so an empty or all-pinned list hides this
			// separator.
			get { return RecentJobItems.Any(item => !item.IsPinned); }
		}

		private readonly ObservableRangeCollection<RecentJobItem> _recentJobItems;
		public ObservableRangeCollection<RecentJobItem> RecentJobItems { get { return _recentJobItems; } }

		private void RecentJobItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(() => ShowFirstPinnedJobSeparator);
			RaisePropertyChanged(() => ShowSecondPinnedJobSeparator);
		}
		#endregion

		#region --- Command methods ---

		private bool CanOpenRecentJob(string workflowFile)
		{
			return true;
		}

		private void OpenRecentJob(string workflowFile)
		{
			try
			{
				_jobManager.OpenJob(workflowFile);
				// The application menu is asked to close only after the job opened without an
				// exception.
				_eventAggregator.Publish<RequestCloseApplicationMenuMessage>(new RequestCloseApplicationMenuMessage());
			}
			catch (Exception jobExisistedException)
			{
				var innerException = jobExisistedException;
				// Follows InnerException down to the last one, so the message shows the underlying
				// cause rather than an outer wrapper.
				while (innerException.InnerException != null)
				{
					innerException = innerException.InnerException;
				}

				var stringInfo = string.Format(
					"Error occurs when opening job '{0}':\r\n\r\n{1}\r\n\r\nDo you want to remove this job from Recent Jobs?",
					workflowFile,
					innerException.Message
				);

				var dialogResult = _messageBoxService.Show(stringInfo, "Open Job", MessageBoxButtons.YesNo, MessageBoxIcon.Error);

				if (dialogResult == DialogResult.Yes)
				{
					// Finds the entry by workflow path, ignoring case, to get the Id the provider
					// needs.
					_recentJobsProvider.RemoveRecentJob(RecentJobItems.Single(x => x.WorkflowFile.Equals(workflowFile,StringComparison.OrdinalIgnoreCase)).Id);
				}
			}
		}

		private bool CanPinRecentJob(Guid jobUid)
		{
			return true;
		}

		private void PinRecentJob(Guid jobUid)
		{
			_recentJobsProvider.ToggleRecentJobPinStatus(jobUid);
		}

		private bool CanDeleteJob(Guid jobUid)
		{
			return true;
		}

		public void DeleteRecentJob(Guid jobUid)
		{
			RecentJobItem recentJob;
			string recentJobName;
			try
			{
				// Single throws unless exactly one item has this Id; that exception is caught
				// below and its message shown.
				recentJob = RecentJobItems.Single(i => i.Id == jobUid);
				recentJobName = (recentJob == null ? string.Empty : recentJob.Name);

				// A job that is currently open is refused with a message, and nothing is deleted.
				if (_jobManager.OpenedJobs.Any(x => x.Uid == jobUid))
				{
					_messageBoxService.Show(
						string.Format("Please close the job: {0} before deleting.", recentJobName),
						"Delete job",
						MessageBoxButtons.OK,
						MessageBoxIcon.Stop);
					return;
				}
				
				var result = _messageBoxService.Show(
							string.Format("Deleting a job will also delete the folders and files on the disk.\r\nAre you sure you want to delete job {0}?", recentJobName),
							"Delete job",
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Question);
				if (result == DialogResult.Yes)
				{
					// Passes the job's workspace to the data context together with its Uid;
					// answering No does nothing.
					_dataContext.DeleteJob(jobUid, recentJob.Workspace);
				}
			}
			catch (Exception e)
			{
				_messageBoxService.Show(e.Message,
					"Delete job",
					 MessageBoxButtons.OK,
					 MessageBoxIcon.Error);
			}
		}

		public void RemoveFromRecentJobs(Guid jobUid)
		{
			// Unlike DeleteRecentJob, this neither asks for confirmation nor calls the data
			// context.
			_recentJobsProvider.RemoveRecentJob(jobUid);
		}

		private void HandleRecentJobsChanged(RecentJobsChangedMessage message)
		{
			// Swaps the contents for a fresh query in one call; the attached collection handler
			// then updates both separators.
			_recentJobItems.ReplaceRange(_recentJobsProvider.FindRecentJobs());
		}

		#endregion
	}
}
