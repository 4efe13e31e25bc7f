/*
 * Job states numbered 0 to 4, from NotStarted to Invalid.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public enum JobStatus
    {
        NotStarted,
        Open,
        OnHold,
        Completed,
        Invalid
    }
}
