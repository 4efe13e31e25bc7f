/*
 * Published when CurrentActivity changes to a different instance; Activity may be null.
 */
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model
{
    public class CurrentActivityChangedMessage
    {
        public Activity Activity { get; private set; }

        public CurrentActivityChangedMessage(Activity activity)
        {
            Activity = activity;
        }
    }
}
