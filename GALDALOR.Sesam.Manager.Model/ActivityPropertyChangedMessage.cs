/*
 * Message carrying the activity whose property changed, fixed at construction.
 */
namespace GALDALOR.Sesam.Manager.Model
{
  using GALDALOR.Sesam.Manager.Model.Activities;
  public class ActivityPropertyChangedMessage
  {
    public Activity Target { get; private set; }
    public ActivityPropertyChangedMessage(Activity activity)
    {
      Target = activity;
    }
  }
}
