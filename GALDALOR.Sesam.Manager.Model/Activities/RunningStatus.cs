/*
 * Run states where Finished equals Completed (2) and Warning equals Failed (3).
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public enum RunningStatus
    {
        NotStarted,
        Running,
        Completed,
        Failed,
        Finished = Completed,
        Warning = Failed
    }
}
