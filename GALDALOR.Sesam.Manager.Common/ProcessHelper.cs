using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Helper class for managing and controlling the running processes used by a particular execution module.
    /// </summary>
    public class ProcessHelper
    {

        private ProcessHelper()
        {
        }

        /// <summary>
        /// Process-wide registry from a key (a process name or a group name) to the processes
        /// registered under it for each job.
        /// </summary>
        public static IDictionary<string, IList<JobProcessPair>> Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Equality covers both the Process object and the job ID, so one process registered for
        /// two jobs forms two distinct entries.
        /// </summary>
        public class JobProcessPair
        {

            public Process Process { get; set; }

            public Guid JobID { get; set; }

            public JobProcessPair(Process process, Guid jobID)
            {
                Process = process;
                JobID = jobID;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;
                if (!(obj is JobProcessPair))
                    return false;
                var item = obj as JobProcessPair;

                return Equals(Process, item.Process) && JobID == item.JobID;
            }

            public bool Equals(Process process, Guid jobID)
            {
                return Equals(process, Process) && jobID == JobID;
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // The 397 multiplier mixes the two hashes; unchecked lets the product wrap
                    // instead of throwing on overflow.
                    return ((Process != null ? Process.GetHashCode() : 0) * 397) ^ JobID.GetHashCode();
                }
            }
        }
        
        static IDictionary<string, IList<JobProcessPair>> _instance = new Dictionary<string, IList<JobProcessPair>>();

        /// <summary>
        /// Call this method when creating a new Process object. key could be a process.name or a "group" name.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="jobID"></param>
        /// <returns></returns>
        public static Process CreateProcess(string key, Guid jobID)
        {
            var p = new Process();
            AddProcess(key, p, jobID);
            return p;
        }

        /// <summary>
        /// If an existing Process object was created using the constructor, this method should be called
        /// to add this object to the container. We do this so that later, when exiting, every process in the container
        /// will terminate.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="p"></param>
        /// <param name="jobID"></param>
        public static void AddProcess(string key, Process p, Guid jobID)
        {
            // A key's list is created on first use. A null key makes the Dictionary throw
            // ArgumentNullException.
            if (!_instance.ContainsKey(key))
            {
                _instance.Add(key, new List<JobProcessPair>());
            }
            var pair = new JobProcessPair(p, jobID);
            // An equal pair is added only once, so registering the same process and job twice has
            // no further effect.
            if (!_instance[key].Contains(pair))
            {
                _instance[key].Add(pair);
            }
        }

        /// <summary>
        /// Start the process p corresponding to this job and add the process object to the Process container.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="p"></param>
        /// <param name="jobID"></param>
        public static void StartProcess(string key, Process p, Guid jobID)
        {
            // The pair is registered before Start, so it stays in the container even if Start
            // throws.
            AddProcess(key, p, jobID);
            p.Start();
        }

        /// <summary>
        /// Get the number of process in the container corresponding to the specified group.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>the number of process in the container corresponding to the specified group</returns>
        public static int ProcessCount(string key)
        {
            // Only processes still running are counted; exited entries stay in the list and are
            // skipped here.
            if (!_instance.ContainsKey(key) || _instance[key] == null) return 0;
            return _instance[key].Count(p => IsRunning(p.Process));
        }

        /// <summary>
        /// Get the number of processes started by the specified job.
        /// </summary>
        /// <param name="jobID"></param>
        /// <returns></returns>
        public static int ProcessCount(Guid jobID)
        {
            // Sums over every key, so a running process registered under two keys for the same job
            // counts twice.
            return _instance.Sum(pair => pair.Value.Count(p => p.JobID == jobID && IsRunning(p.Process)));
        }

        private static bool IsRunning(Process process)
        {
            try
            {
                // HasExited throws InvalidOperationException when no process is associated with
                // the object, for example before Start; that case counts as not running.
                return !process.HasExited;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
