/*
 * Tracks the current job and activity plus the open jobs, and creates, opens, closes, saves and
 * unsaves jobs; CloseJob works by id or by workflow file.
 */
using System;
using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Model
{
    public interface IJobManager
    {
        Job CurrentJob { get; set; }

        Activities.Activity CurrentActivity { get; set; }

        IEnumerable<Job> OpenedJobs { get; }

        Job CreateJob();

        Job CreateJob(string workflowFile);

        /// <summary>
        /// workflowFile defaults to null, so a job of a given type can be created without a file.
        /// </summary>
        Job CreateJob(SesamApplication type, string workflowFile = null);

        Job OpenJob(string workflowFile);

        void CloseJob(Guid uid);

        void CloseJob(string workflowFile);

        void SaveJob(Job job);

        void UnsaveJob(Job job);

        bool IsJobNameExists(string name, Guid id, string root);
    }
}
