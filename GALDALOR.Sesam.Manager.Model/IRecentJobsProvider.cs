/*
 * Recent job list keyed by Guid: look up, list, toggle pins, remove and update from a Job, with
 * SaveRecentJobs as a separate call.
 */
using System;
using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Model
{
    public interface IRecentJobsProvider
    {
        RecentJobItem GetRecentJob(Guid id);

        IEnumerable<RecentJobItem> FindRecentJobs();

        void ToggleRecentJobPinStatus(Guid id);

        void RemoveRecentJob(Guid id);

        void UpdateRecentJob(Job job);

        void SaveRecentJobs();
    }
}
