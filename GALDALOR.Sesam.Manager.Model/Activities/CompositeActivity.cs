/*
 * Maintains an ordered tree of child activities and keeps each child's variable binding, workspace
 * folder and run status in step with the collection. ActivitiesCollectionChanged is the central
 * hook: adding a child binds its name and places its workspace under this one, and removing a
 * child unbinds every name in its subtree. Most tree-wide operations are passed down to each child
 * recursively, including UID reset, validation, status reset, output removal, comment handling and
 * the active flag. Renaming this activity or changing its workspace moves the children's
 * workspaces along with it. For execution, only children that are active and whose UID is in the
 * selection become subtasks and contexts.
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Linq;

  using GALDALOR.BRIX.TaskExecution.ExecutionModel;
  using GALDALOR.Commons.ObservableModel;
  using GALDALOR.Commons.ObservableModel.Utilities;
  using GALDALOR.Sesam.Manager.Common;
  using GALDALOR.Sesam.Manager.Model.Script;

  public class CompositeActivity : Activity
  {
    /// <summary>
    /// Reprensents the <see cref="ObservableProperty"/> that repreents the child activities.
    /// </summary>
    private static readonly ObservableProperty<ActivityCollection> ActivitiesProperty =
      ObservableProperty.Register<CompositeActivity, ActivityCollection>(x => x.Activities);

    /// <summary>
    /// Represents the <see cref="ObservableProperty"/> that represents whether the child activities run parallelly.
    /// </summary>
    private static readonly ObservableProperty<bool> RunParallelProperty =
      ObservableProperty.Register<CompositeActivity, bool>(x => x.RunParallel);

    /// <summary>
    /// Initializes a new instance of the <see cref="CompositeActivity"/> class.
    /// </summary>
    public CompositeActivity()
    {
      BeginInit();
      RunParallel = false;
      Activities = new ActivityCollection();
      // The handler is attached only to the collection created here. A collection later assigned
      // through the Activities setter is not subscribed.
      Activities.CollectionChanged += ActivitiesCollectionChanged;
      EndInit();
    }

    /// <summary>
    /// Set or retrieves whether the child activities run parallelly.
    /// </summary>
    /// <value>
    /// <see langword="true"/> if the child activities run parallelly; otherwise, <see
    /// langword="false"/>.
    /// </value>
    [Browsable(false)]
    public bool RunParallel
    {
      get { return GetValue(RunParallelProperty); }
      set { SetValue(RunParallelProperty, value); }
    }

    /// <summary>
    /// Retrieves or sets the child activities.
    /// </summary>
    [Browsable(false)]
    public ActivityCollection Activities
    {
      get { return GetValue(ActivitiesProperty); }
      set { SetValue(ActivitiesProperty, value); }
    }

    /// <summary>
    /// Resets this activity's own UID first, then each child's. Composite children recurse the same
    /// way, so the whole subtree gets new UIDs.
    /// </summary>
    public override void ResetUid()
    {
      base.ResetUid();
      foreach (var activity in Activities)
      {
        activity.ResetUid();
      }
    }

    public override bool IsWorkspaceEnabled
    {
      // Editing the workspace is allowed only while it is empty. OnWorkspaceChanged invalidates
      // IsWorkspaceEnabledProperty so that this value is read again.
      get { return IsWorkspaceEmpty(); }
    }

    /// <summary>
    /// Refuses to add when this activity's workspace folder does not exist on disk; it shows a
    /// message and leaves the collection unchanged. The Add call raises CollectionChanged, so the
    /// handler has already run, possibly assigning the child's workspace, before OnActivityInserted
    /// is called with the caller's flag.
    /// </summary>
    public void AddChild(Activity activity, bool needApplyJobValue = true)
    {
      if (!System.IO.Directory.Exists(this.Workspace))
      {
        this.GetService<IMessageBoxService>().Show(
          "Add activity failed due to the workspace does not exist.",
          "Add activity",
          MessageBoxButtons.OK,
          MessageBoxIcon.Information);
        return;
      }

      this.Activities.Add(activity);
      activity.OnActivityInserted(needApplyJobValue);
    }

    /// <summary>
    /// Only the first item of NewItems or OldItems is processed. Replace, Move and Reset actions
    /// fall through without any work and without a status change.
    /// </summary>
    private void ActivitiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          {
            Activity newActivity = e.NewItems[0] as Activity;
            if (newActivity != null)
            {
              // This check must come before the workspace step below, because InitWorkspace fills
              // the workspace and the child would then no longer count as new.
              if (IsNewActivity(newActivity) && !string.IsNullOrWhiteSpace(newActivity.Name))
              {
                newActivity.OnActivityInserted(true);
              }

              if (!string.IsNullOrWhiteSpace(newActivity.Name))
              {
                BindVariable(newActivity.Name, newActivity);
              }

              // Workspace placement is skipped entirely while this activity has no workspace.
              if (!string.IsNullOrWhiteSpace(Workspace))
              {
                if (string.IsNullOrWhiteSpace(newActivity.Workspace))
                {
                  // Example: a parent workspace of C:\Jobs\A and a child named Step1 give
                  // C:\Jobs\A\Step1.
                  InitWorkspace(newActivity);
                }
                else
                {
                  // A relative workspace is resolved against the parent's: Sub becomes
                  // C:\Jobs\A\Sub. Rooted paths are kept as they are.
                  if (!System.IO.Path.IsPathRooted(newActivity.Workspace))
                  {
                    newActivity.Workspace = System.IO.Path.Combine(this.Workspace, newActivity.Workspace);
                  }

                  IOHelper.EnsureFolderExists(newActivity.Workspace);
                  newActivity.TraceWorkspace(string.Empty, newActivity.Workspace);
                }
              }
            }
          }

          // Any add invalidates a previous run, even when the item is not an Activity.
          Status = RunningStatus.NotStarted;
          break;
        case NotifyCollectionChangedAction.Remove:
          Activity oldActivity = e.OldItems[0] as Activity;
          if (oldActivity != null)
          {
            // Names are gathered from the whole removed subtree, so nested descendants are unbound
            // as well, not only the direct child.
            IList<string> names = oldActivity.GetAllActivityProperties(a => a.Name);
            foreach (string name in names)
            {
              UnbindVariable(name);
            }

            // Mirrors the add path: the trace goes from the old workspace to empty.
            oldActivity.TraceWorkspace(oldActivity.Workspace, string.Empty);
          }

          Status = RunningStatus.NotStarted;
          break;
      }
    }

    /// <summary>
    /// An activity counts as new exactly when its workspace is blank.
    /// </summary>
    private static bool IsNewActivity(Activity activity)
    {
      return string.IsNullOrWhiteSpace(activity.Workspace);
    }

    private void InitWorkspace(Activity activity)
    {
      activity.BeginInit();
      // No trailing backslash is appended here, unlike the rename and move paths, which use
      // AppendBackslash.
      string newWorkspace = System.IO.Path.Combine(Workspace, activity.Name);
      activity.ChangeWorkspace(newWorkspace, false);
      activity.EndInit();
    }

    /// <summary>
    /// Determines the index of a specific activity.
    /// </summary>
    /// <param name="activity">
    /// The activity to locate.
    /// </param>
    /// <returns>
    /// The index of the input activity if found within the activity collection; otherwise, –1.
    /// </returns>
    public int IndexOf(Activity activity)
    {
      return Activities.IndexOf(activity);
    }

    /// <summary>
    /// Inserts an activity to the activity collection at the index of a specific activity.
    /// </summary>
    /// <param name="insertedActivity">
    /// The inserted activity
    /// </param>
    /// <param name="activity">
    /// The activity to locate.
    /// </param>
    public void InsertBefore(Activity insertedActivity, Activity activity)
    {
      // An anchor that is not found makes the new activity go to the end.
      int index = Activities.IndexOf(activity);
      if (index < 0)
      {
        Activities.Add(insertedActivity);
      }
      else
      {
        Activities.Insert(index, insertedActivity);
      }
    }

    /// <summary>
    /// Inserts an activity to the activity collection after a specific activity.
    /// </summary>
    /// <param name="insertedActivity">
    /// The inserted activity
    /// </param>
    /// <param name="activity">
    /// The activity to locate.
    /// </param>
    public void InsertAfter(Activity insertedActivity, Activity activity)
    {
      int index = Activities.IndexOf(activity);
      // Appending is used when the anchor is missing or is last. With 3 items and the anchor at
      // index 2, 2+1 >= 3, so Add is used. With the anchor at index 0, the item is inserted at 1.
      if (index < 0 || index + 1 >= Activities.Count)
      {
        Activities.Add(insertedActivity);
      }
      else
      {
        Activities.Insert(index + 1, insertedActivity);
      }
    }

    /// <summary>
    /// Removes a specific activity from the activity collection.
    /// </summary>
    /// <param name="activity">
    /// The activity to remove.
    /// </param>
    public void Remove(Activity activity)
    {
      // Raises the Remove branch of ActivitiesCollectionChanged, which unbinds the subtree's
      // names.
      Activities.Remove(activity);
    }

    /// <summary>
    /// Gets the total child count.
    /// </summary>
    /// <returns>
    /// The total child count
    /// </returns>
    public int Count()
    {
      return Activities.Count;
    }

    /// <inheritdoc/>
    public override bool HasError
    {
      get
      {
        // Returns true as soon as any child reports an error. Composite children check their own
        // children, so an error anywhere in the subtree shows up here.
        foreach (Activity activity in this.Activities)
        {
          if (activity.HasError)
          {
            return true;
          }
        }

        return base.HasError;
      }
    }

    public override IList<T> GetAllActivityProperties<T>(Func<Activity, T> propertySelector)
    {
      // The base results for this activity come first, then each child's full list in collection
      // order, giving a depth-first order. Task.CurrentRunning uses this with x => x to walk every
      // activity.
      List<T> properties = new List<T>(base.GetAllActivityProperties(propertySelector));
      foreach (Activity activity in this.Activities)
      {
        properties.AddRange(activity.GetAllActivityProperties(propertySelector));
      }

      return properties;
    }

    public override void ValidateName(string newName, ValidationArgs args)
    {
      base.ValidateName(newName, args);
      // Blocked because a rename moves the workspace in OnNameChanged.
      if (!IsWorkspaceEmpty())
      {
        args.AddError("The name cannot be changed because its workspace is not empty.");
      }
    }

    public override bool CopyAttachmentTo(string oldAttachmentPath, string newAttachmentPath)
    {
      bool isFound = base.CopyAttachmentTo(oldAttachmentPath, newAttachmentPath);
      IEventAggregator eventAggregator = this.GetService<IEventAggregator>();
      // The notification is published only when an aggregator can be resolved. The base result is
      // returned either way.
      if (eventAggregator != null)
      {
        eventAggregator.Publish(new CurrentActivityChangedMessage(this));
      }

      return isFound;
    }

    /// <summary>
    /// Called when the <see cref="Activity.Name"/> property was changed by the user.
    /// </summary>
    /// <param name="oldName">
    /// The old name that was changed.
    /// </param>
    /// <param name="newName">
    /// The newly changed-to name.
    /// </param>
    protected override void OnNameChanged(string oldName, string newName)
    {
      base.OnNameChanged(oldName, newName);
      // A blank old name means a first naming, and then the workspace is left alone. The workspace
      // is also left alone when there is no relational parent.
      if (!string.IsNullOrWhiteSpace(oldName))
      {
        Activity parent = GetRelationalParent<Activity>();
        if (parent != null)
        {
          // The old path is captured before ChangeWorkspace so that attachment paths can be
          // rewritten from old to new.
          string oldWorkspace = Workspace;
          string newWorkspace = IOHelper.AppendBackslash(System.IO.Path.Combine(parent.Workspace, newName));
          ChangeWorkspace(newWorkspace, true);
          UpdateAttachmentsPath(oldWorkspace, newWorkspace);
        }
      }
    }

    protected override void ValidateWorkspace(string newWorkspace, ValidationArgs args)
    {
      base.ValidateWorkspace(newWorkspace, args);
      // Clearing the workspace skips the emptiness check.
      if (string.IsNullOrWhiteSpace(newWorkspace))
      {
        return;
      }

      if (!IsWorkspaceEmpty())
      {
        args.AddError("The workspace cannot be changed because it is not empty.");
      }
    }

    protected override void OnWorkspaceChanged(string oldWorkspace, string newWorkspace)
    {
      base.OnWorkspaceChanged(oldWorkspace, newWorkspace);

      // all children should move from old workspace to new workspace
      foreach (Activity child in this.Activities)
      {
        // Only children inside the old workspace follow it. Example: old C:\J\A\, new C:\J\B\,
        // child C:\J\A\S1 becomes C:\J\B\S1\. A child rooted elsewhere stays where it is.
        if (child.Workspace.StartsWith(oldWorkspace))
        {
          string newChildWorkspace = IOHelper.AppendBackslash(System.IO.Path.Combine(newWorkspace, child.Name));
          child.ChangeWorkspace(newChildWorkspace, true);
        }
      }

      InvalidateProperty(IsWorkspaceEnabledProperty);
    }

    /// <inheritdoc/>
    protected override void OnIsActiveChanged()
    {
      // The flag is pushed to each child, and composite children push it further down.
      foreach (var activity in this.Activities)
      {
        activity.IsActive = IsActive;
      }
    }

    public override IExecutableTask CreateExecutableTask(bool hasPrepostAction, IList<Guid> selectedActivities)
    {
      // Subtasks run in order unless RunParallel is set.
      CompositeExecutableTask task = new CompositeExecutableTask { RunSequentially = !RunParallel };
      task.NotifyProgress(TaskProgressNotified, true);
      foreach (var activity in Activities)
      {
        // A child is included only if it is active and its UID is in selectedActivities. The same
        // list is passed down, so nested children need their own UIDs selected. If no child
        // qualifies, the composite task has no subtasks.
        if (activity.IsActive && selectedActivities.Contains(activity.Uid))
        {
          task.AddSubTask(activity.CreateExecutableTask(hasPrepostAction, selectedActivities));
        }
      }

      return task;
    }

    public override object CreateContext(IList<Guid> selectedActivities)
    {
      // Uses the same filter and order as CreateExecutableTask, so each context sits at the same
      // position as its subtask.
      List<object> contexts = new List<object>();
      foreach (Activity activity in Activities)
      {
        if (activity.IsActive && selectedActivities.Contains(activity.Uid))
        {
          contexts.Add(activity.CreateContext(selectedActivities));
        }
      }

      return contexts;
    }

    public override void ResetStatus(bool resetChilden = false)
    {
      base.ResetStatus(resetChilden);
      // Children are reset only on request, and each is told to reset its own children too.
      if (resetChilden)
      {
        foreach (Activity activity in Activities)
        {
          activity.ResetStatus(true);
        }
      }
    }

    public override void RemoveOutputFiles()
    {
      foreach (Activity activity in this.Activities)
      {
        activity.RemoveOutputFiles();
      }
    }

    /// <summary>
    /// Children are validated before this activity's own base validation.
    /// </summary>
    public override void Validate()
    {
      foreach (var observable in Activities)
      {
        observable.Validate();
      }

      base.Validate();
    }

    public override void CollectCommentProperties()
    {
      base.CollectCommentProperties();
      foreach (var observable in Activities)
      {
        observable.CollectCommentProperties();
      }
    }

    public override void CloseCommentProperties()
    {
      base.CloseCommentProperties();
      foreach (var observable in Activities)
      {
        observable.CloseCommentProperties();
      }
    }
  }
}
