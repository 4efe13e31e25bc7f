/*
 * Exposes a read-only current Job and selected Activity.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public interface IJobHost
    {
        Job Job
        {
            get;
        }

        Activities.Activity SelectedActivity
        {
            get;
        }
    }
}
