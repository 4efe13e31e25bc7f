/*
 * Published by the CurrentJob setter with the previous and the new job, either of which may be
 * null.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public class CurrentJobChangedMessage
    {
        public Job OldJob { get; private set; }

        public Job NewJob { get; private set; }

        public CurrentJobChangedMessage(Job oldJob, Job newJob)
        {
            OldJob = oldJob;
            NewJob = newJob;
        }
    }
}
