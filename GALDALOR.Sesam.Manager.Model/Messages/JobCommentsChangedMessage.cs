/*
 * Message carrying one Job, set in the constructor and read-only afterward.
 */
namespace GALDALOR.Sesam.Manager.Model.Messages
{
    public class JobCommentsChangedMessage
    {
        public Job Job { get; private set; }
        public JobCommentsChangedMessage(Job job)
        {
            Job = job;
        }
    }
}
