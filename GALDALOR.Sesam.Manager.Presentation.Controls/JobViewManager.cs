using System;
using System.Linq;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Shows each open job as a JobDesignerViewModel document; the view manager's document messages keep
    /// the job manager's OpenedJobs and CurrentJob up to date.
    /// </summary>
    public class JobViewManager : IJobViewManager
    {
        private readonly IViewManager _viewManager;
        private readonly IEventAggregator _eventAggregator;

        public JobViewManager(IViewManager viewManager, IEventAggregator eventAggregator)
        {
            _viewManager = viewManager;
            _eventAggregator = eventAggregator;
        }

        public void OpenJob(Job job)
        {
            // An already open job is brought to the front by its ViewUid rather than opened in a
            // second designer document.
            if (_viewManager.ContainsDocument(job.ViewUid))
            {
                _viewManager.ActivateDocument(job.ViewUid);
            }
            else
            {
                _viewManager.OpenDocument(new JobDesignerViewModel(job, _eventAggregator));
            }
        }

        public void CloseJob(Guid uid)
        {
            // Only documents that host a job are matched. If no open document holds a job with
            // this uid, nothing is closed.
            var document = _viewManager.GetDocuments().FirstOrDefault(x => x is IJobHost && ((IJobHost)x).Job.Uid == uid);
            if (document != null)
            {
                _viewManager.CloseDocument(document);
            }
        }
    }
}
