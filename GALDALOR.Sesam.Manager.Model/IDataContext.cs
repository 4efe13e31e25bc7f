/*
 * Opens and saves jobs by workflow file, and deletes a job by its id plus its workspace.
 */
using System;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Utilities;

namespace GALDALOR.Sesam.Manager.Model
{
    public interface IDataContext
    {
        Job OpenJob(string workflowFile, bool updateAccessInfo);

        void SaveJob(Job job);

        void DeleteJob(Guid jobId, string workspace);
    }
}
