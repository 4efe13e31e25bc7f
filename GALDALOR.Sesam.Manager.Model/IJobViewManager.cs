/*
 * Opens a view for a Job and closes it by its Guid.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
    public interface IJobViewManager
    {
        void OpenJob(Job job);

        void CloseJob(Guid uid);
    }
}
