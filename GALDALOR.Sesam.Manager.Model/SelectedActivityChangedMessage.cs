/*
 * Carries the newly selected activity. JobManager adopts it as the current activity only when it
 * belongs to the current job.
 */
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model
{
    public class SelectedActivityChangedMessage
    {       

        public SelectedActivityChangedMessage(Activity newActivity)
        {
            NewActivity = newActivity;
        }

        public Activity NewActivity { get; set; }
    }

}
