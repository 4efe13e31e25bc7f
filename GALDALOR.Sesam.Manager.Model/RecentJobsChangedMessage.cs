/*
 * Empty message type: it carries no data, so its arrival alone is the signal.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public class RecentJobsChangedMessage
    {
    }
}
