/*
 * Guards edits to a list of child activities. An insert is refused when the child has a non-blank
 * name already returned by the owning job's GetAllActivityProperties. A removal is refused while
 * the child, or any CompositeActivity above it, has Running status.
 */
using System;
using System.Linq;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class ActivityCollection : RelationalList<Activity>
    {
        protected override void InsertItem(int index, Activity child)
        {
            // The name check runs before the base insert, so a rejected child never enters the
            // list; the comparison uses Equals, so names differing only in case are allowed.
            CheckName(child);
            base.InsertItem(index, child);
        }

        private void CheckName(Activity activity)
        {
            // The owner is cast to Activity and its job is looked up on each insert.
            var parent=(Activity) RelationalParent;
            var job = parent.FindJob();
            if (!string.IsNullOrWhiteSpace(activity.Name))
            {
                if (job.GetAllActivityProperties(x => x.Name).Any(x => x.Equals(activity.Name)))
                {
                    throw new InvalidOperationException(string.Format("The activity '{0}' already exists.", activity.Name));
                }
            }
        }

        protected override void RemoveItem(int index)
        {
            if (IsRunning(Items[index]))
            {
                throw new InvalidOperationException(
                    string.Format("The activity '{0}' is running and cannot be removed.", Items[index].Name));
            }

            base.RemoveItem(index);
        }

        /// <summary>
        /// Walks from the activity up through CompositeActivity parents until the parent is null,
        /// so a running ancestor also blocks removal.
        /// </summary>
        private bool IsRunning(Activity activity)
        {
            var isRunning = false;
            while (activity != null)
            {
                if(activity.Status==RunningStatus.Running)
                {
                    isRunning = true;
                    break;
                }
                activity = activity.GetRelationalParent<CompositeActivity>();
            }
            return isRunning;
        }
    }
}
