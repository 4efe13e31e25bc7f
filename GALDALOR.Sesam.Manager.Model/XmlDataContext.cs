/*
 * Opens, saves and deletes jobs stored as XML workflow files, keeping the recent-jobs list in
 * step. Opening realigns the file's workspace, deserializes it through the serialization service
 * and converts its paths to absolute. Saving serializes the job, then rewrites the file so paths
 * under the workspace become relative. Before opening, a workflow file whose unique id is already
 * listed for a different file gets a fresh id.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using GALDALOR.Commons.ObservableModel.Serialization;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Activities;
using log4net;

namespace GALDALOR.Sesam.Manager.Model
{
    public class XmlDataContext : IDataContext
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IRecentJobsProvider _recentJobsProvider;
        private readonly ISerializationService _serializationService;

        public XmlDataContext(IRecentJobsProvider recentJobsProvider, ISerializationService serializationService)
        {
            _recentJobsProvider = recentJobsProvider;
            _serializationService = serializationService;
        }

        /// <summary>
        /// Throws InvalidOperationException for a missing file. With updateAccessInfo false, the
        /// job is returned without stamping access details or touching the recent-jobs list.
        /// </summary>
        public Job OpenJob(string workflowFile, bool updateAccessInfo = true)
        {
            if (!File.Exists(workflowFile))
            {
                throw new InvalidOperationException(string.Format("Could not find file: '{0}'.", workflowFile));
            }
            
            Guid workflowUid;
            if (DataAccessUtility.TryGetJobUidFromWorkflowFile(workflowFile, out workflowUid))
            {
                var recentJob = _recentJobsProvider.GetRecentJob(workflowUid);
                // The path comparison ignores case. A match on the same path needs no change.
                if (recentJob != null && !recentJob.WorkflowFile.Equals(workflowFile, StringComparison.OrdinalIgnoreCase))
                {
                    Guid newUid = Guid.NewGuid();
                    // A different path with the same Uid, as with a copied job folder, gets a new
                    // Guid written to the file before it is deserialized. This keeps the two jobs
                    // from sharing a recent-jobs entry.
                    ResetJobUidInWorkflowFile(workflowFile, newUid);
                }
            }

            // Must run before deserializing so the workspace and paths read in match the folder
            // the file is in now.
            DataAccessUtility.EnsureJobWorkspace(workflowFile);
            var job = DeserializeJob(workflowFile);
            if (updateAccessInfo)
            {
                job.LastAccessedDate = DateTime.Now;
                job.LastAccessedBy = Environment.UserName;
                _recentJobsProvider.UpdateRecentJob(job);
            }
            return job;
        }

        /// <summary>
        /// Both the modified and accessed stamps take the same current user. The recent-jobs entry
        /// is updated before the file is written.
        /// </summary>
        public void SaveJob(Job job)
        {
            job.LastModifiedDate = DateTime.Now;
            job.LastAccessedDate = DateTime.Now;
            job.LastModifiedBy = Environment.UserName;
            job.LastAccessedBy = Environment.UserName;
            _recentJobsProvider.UpdateRecentJob(job);

            SerializeJob(job.WorkflowFile, job);
        }

        /// <summary>
        /// Deletes the job.
        /// </summary>
        /// <param name="jobId">The uid.</param>
        /// <param name="workspace">The workspace.</param>
        public void DeleteJob(Guid jobId, string workspace)
        {
            // The folder is deleted first, and the recent-jobs entry is removed only after that
            // call returns.
            workspace.DeleteDir();
            _recentJobsProvider.RemoveRecentJob(jobId);
        }

        /// <summary>
        /// The file is saved back even when no Job or UniqueID element was found. Any load or save
        /// exception is swallowed.
        /// </summary>
        private static void ResetJobUidInWorkflowFile(string workflowFile, Guid newUid)
        {
            if(!File.Exists(workflowFile)) return;
            try
            {
                var document = XDocument.Load(workflowFile);
                XNamespace xn = @"http://www.galdalor.com/2010/ObservableModel";
                var jobNode = document.Element(xn + "Job");
                if (jobNode != null)
                {
                    var uniqueIdNode = jobNode.Element(xn + "UniqueID");
                    if (uniqueIdNode != null)
                    {
                        uniqueIdNode.Value = newUid.ToString();
                    }
                }
                document.Save(workflowFile);
            }
            catch { }
        }

        private static void SerializeJob(string fileName, Job job)
        {
            Path.GetDirectoryName(fileName).EnsureFolderExists();
            // Serialization here uses its own XmlObjectSerializer rather than the injected
            // serialization service used for reading.
            var serializer = new XmlObjectSerializer(null);
            using (XmlWriter fileStream = XmlWriter.Create(fileName, new XmlWriterSettings{Indent = true}))
            {
                serializer.Serialize(job, fileStream);
            }

            // The file is first written with the job's paths as they are in memory, then rewritten
            // so the workspace prefix is stripped.
            DataAccessUtility.ChangePathsToRelative(fileName);
        }

        private Job DeserializeJob(string workflowFile)
        {
            Job job;
            using (var stream = new StreamReader(workflowFile).BaseStream)
            {
                job = _serializationService.Deserialize(stream, SerializationFormat.Xml) as Job;
                // Turns the relative paths stored on disk back into absolute ones, the reverse of
                // what SerializeJob leaves in the file.
                if (job != null) job.UseAbsolutePath();
            }

            return job;
        }
    }
}
