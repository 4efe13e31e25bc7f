/*
 * Published by SaveJob after a dirty job has been written and marked clean.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public class JobSavedMessage
    {
        public Job Job { get; private set; }

        public JobSavedMessage(Job job)
        {
            Job = job;
        }
    }
}
