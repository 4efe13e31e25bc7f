/*
 * Keeps recently opened jobs in a dictionary keyed by job id, filled from an XML file when the
 * object is built and written back after each change. Toggling a pin, removing a job or updating a
 * job first changes the dictionary, then publishes a RecentJobsChangedMessage, then saves. A save
 * builds a new SesamManager document if the file is missing or its root is not SesamManager.
 * Otherwise it rewrites only the Jobs element and keeps the rest of the document. Listing and
 * saving both put pinned jobs first, then the most recently accessed; the listing is capped by the
 * configured count and the file at 50 entries.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    using GALDALOR.Sesam.Manager.Common;

    using log4net;

    /// <Description>
    ///     This class is used to provide the recently jobs information
    /// </Description>
    public class RecentJobsProvider : IRecentJobsProvider
    {
        #region Constants and Fields
        // if the recent jobs count is larger than the maximum count, the old job records will be removed.
        private const int MaxRecentJobsCount = 50;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IOptionsService _optionsService;
        private readonly IEventAggregator _eventAggregator;

        // restore the recently opened jobs 
        // [Key]: job id, [Value]: recently job item
        private readonly IDictionary<Guid, RecentJobItem> _recentJobDict = new Dictionary<Guid, RecentJobItem>();

        // recent jobs file
        private readonly string _recentJobsFile;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Load reads _recentJobsFile, so it must run after that field is set and after
        /// EnsureRecentJobsFile has been called.
        /// </summary>
        public RecentJobsProvider(IApplicationPreferences applicationPreferences
            , IOptionsService optionsService, IEventAggregator eventAggregator)
        {
            this._optionsService = optionsService;
            this._eventAggregator = eventAggregator;
            this._recentJobsFile = applicationPreferences.RecentJobsFile;

            // ensure the folder exists
            DataAccessUtility.EnsureRecentJobsFile(applicationPreferences.RecentJobsFile);

            // XDocument.Load in Load sits outside its try block, so an unreadable file makes this
            // constructor throw, while bad job entries are only logged.
            this.Load();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// An unknown id returns null instead of throwing.
        /// </summary>
        public RecentJobItem GetRecentJob(Guid id)
        {
            if (!_recentJobDict.ContainsKey(id))
                return null;

            return _recentJobDict[id];
        }

        public IEnumerable<RecentJobItem> FindRecentJobs()
        {
            // Descending on a bool puts pinned (true) items first. ShowRecentJobsCount is read
            // now, but the ordering runs when the result is enumerated, so it reflects the
            // dictionary at that later time. A count larger than the number of entries returns
            // them all.
            return _recentJobDict.Values
                                 .OrderByDescending(i => i.IsPinned)
                                 .ThenByDescending(i => i.LastAccessedDate)
                                 .Take(_optionsService.Retrieve().ShowRecentJobsCount);
        }

        /// <summary>
        /// An unknown id still publishes a change message and saves the file.
        /// </summary>
        public void ToggleRecentJobPinStatus(Guid id)
        {
            if (_recentJobDict.ContainsKey(id))
                _recentJobDict[id].IsPinned = !_recentJobDict[id].IsPinned;
            this._eventAggregator.Publish(new RecentJobsChangedMessage());
            this.SaveRecentJobs();
        }

        public void RemoveRecentJob(Guid id)
        {
            if (!_recentJobDict.ContainsKey(id))
                return;

            this._recentJobDict.Remove(id);
            this._eventAggregator.Publish(new RecentJobsChangedMessage());
            this.SaveRecentJobs();
        }

        /// <summary>
        /// A new id first drops every record with the same workflow file, ignoring case, so one
        /// workflow file keeps one entry. A known id is updated in place and keeps its pin status.
        /// </summary>
        public void UpdateRecentJob(Job job)
        {
            if (!_recentJobDict.ContainsKey(job.Uid))
            {
                this.RemoveOverridesJobRecord(job);
                this._recentJobDict.Add(job.Uid, new RecentJobItem(job.Uid, job.Name, job.Workspace, job.WorkflowFile, job.LastAccessedDate, false));
            }
            else
            {
                var recentJobItem = this._recentJobDict[job.Uid];
                recentJobItem.Name = job.Name;
                recentJobItem.WorkflowFile = job.WorkflowFile;
                recentJobItem.Workspace = job.Workspace;
                recentJobItem.LastAccessedDate = job.LastAccessedDate;
            }

            this._eventAggregator.Publish(new RecentJobsChangedMessage());
            this.SaveRecentJobs();
        }

        /// <summary>
        /// Remove the overrides job records from the recent job data
        /// </summary>
        /// <param name="job">Job that has been saved</param>
        private void RemoveOverridesJobRecord(Job job)
        {
            // The keys are copied with ToList before removal, because removing from the dictionary
            // while enumerating it would throw.
            var xtempKey = (from x in this._recentJobDict
                            where string.Equals(x.Value.WorkflowFile, job.WorkflowFile, StringComparison.OrdinalIgnoreCase)
                            select x.Key).ToList();
            xtempKey.ForEach(x => this._recentJobDict.Remove(x));
        }

        /// <summary>
        /// A missing file gets a whole new document, including the current options; an existing
        /// file only has its Jobs list replaced.
        /// </summary>
        public void SaveRecentJobs()
        {
            if (!File.Exists(this._recentJobsFile))
            {
                this.GenerateRecentJobsFile(this._recentJobsFile);
                return;
            }

            this.UpdateRecentJobsFile();
        }

        #endregion Public Methods

        #region Methods

        private void GenerateRecentJobsFile(string fileName)
        {
            var options = this._optionsService.Retrieve();

            var sesamManagerElement = new XElement("SesamManager");
            // The version element is written as "6.2".
            sesamManagerElement.Add(new XElement("Version", string.Format("{0}.{1}", 6, 2)));
            sesamManagerElement.Add(options.ToXml());

            var recentJobsElement = new XElement("Jobs");
            sesamManagerElement.Add(recentJobsElement);
            this.AddRecentJobElement(recentJobsElement);

            sesamManagerElement.Save(fileName);
        }

        private void UpdateRecentJobsFile()
        {
            // A malformed file throws here. A file with a different root element is overwritten
            // entirely by a freshly generated document.
            var doc = XDocument.Load(_recentJobsFile);
            var root = doc.Element("SesamManager");
            if (root == null)
            {
                this.GenerateRecentJobsFile(this._recentJobsFile);
                return;
            }

            var recentJobsElement = root.Element("Jobs");
            if (recentJobsElement == null)
            {
                recentJobsElement = new XElement("Jobs");
                root.Add(recentJobsElement);
            }
            else
            {
                // RemoveAll clears the old Job children so the list is rewritten from the
                // dictionary rather than appended to.
                recentJobsElement.RemoveAll();
            }

            this.AddRecentJobElement(recentJobsElement);
            root.Save(this._recentJobsFile);
        }

        private void AddRecentJobElement(XElement recentJobsElement)
        {
            // With 70 entries, Take(Math.Min(70, 50)) writes 50: pinned ones first, then the
            // newest. The other 20 stay in memory until the next load, which no longer sees them.
            int itemCount = _recentJobDict.Count;
            var recentJobs = _recentJobDict.Values
                                           .OrderByDescending(i => i.IsPinned)
                                           .ThenByDescending(i => i.LastAccessedDate)
                                           .Take(Math.Min(itemCount, MaxRecentJobsCount));

            XElement jobElement;
            foreach (var recentJob in recentJobs)
            {
                jobElement = new XElement("Job");
                recentJobsElement.Add(jobElement);
                jobElement.Add(new XElement("UniqueID", recentJob.Id));
                jobElement.Add(new XElement("Name", recentJob.Name));
                jobElement.Add(new XElement("Workspace", recentJob.Workspace));
                jobElement.Add(new XElement("WorkflowFile", recentJob.WorkflowFile));
                // The DateTime is stored in XML date format, which Load parses back with
                // DateTime.Parse.
                jobElement.Add(new XElement("LastAccessedDate", recentJob.LastAccessedDate));
                jobElement.Add(new XElement("IsPinned", recentJob.IsPinned));
            }
        }

        private void Load()
        {
            var doc = XDocument.Load(_recentJobsFile);

            if (doc.Root == null)
                return;

            // If one entry fails to convert, loading stops there: entries read before it are kept
            // and the error is logged.
            try
            {
                var jobs = doc.Root.Element("Jobs");
                if (jobs == null)
                    return;

                foreach (var recentJob in jobs.Elements("Job"))
                {
                    // The explicit Guid and bool casts and DateTime.Parse throw on a missing or
                    // unparseable element. The string casts yield null for a missing element.
                    var id = (Guid)recentJob.Element("UniqueID");
                    var name = (string)recentJob.Element("Name");
                    var workspace = (string)recentJob.Element("Workspace");
                    var workFlowFile = (string)recentJob.Element("WorkflowFile");
                    var lastAccessedDate = DateTime.Parse((string)recentJob.Element("LastAccessedDate"));
                    var isPinned = (bool)recentJob.Element("IsPinned");

                    // With duplicate ids in the file, the first record wins.
                    if (_recentJobDict.ContainsKey(id))// ignore the job record which has same id with previous job.
                        continue;

                    var recentJobItem = new RecentJobItem(id, name, workspace, workFlowFile, lastAccessedDate, isPinned);
                    _recentJobDict.Add(id, recentJobItem);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when loading recent jobs from '" + _recentJobsFile + "'.", ex);
            }
        }

        #endregion
    }
}
