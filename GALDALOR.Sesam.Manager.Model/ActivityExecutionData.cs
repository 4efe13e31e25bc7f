/*
 * Holds execution timing for one activity, keyed by its Guid. The start and end times go through
 * SetValue to raise change notifications, while Id and IsLoggingCommands are plain properties.
 */
namespace GALDALOR.Sesam.Manager.Model
{
  using System;
  using GALDALOR.Sesam.Manager.Common;

  public class ActivityExecutionData : Observable
  {
    private DateTime? _startExecutionTime;
    private DateTime? _endExecutionTime;

    public ActivityExecutionData(Guid id)
    {
      Id = id;
      IsLoggingCommands = false;
    }

    public Guid Id { get; private set; }

    public bool IsLoggingCommands { get; set; }

    /// <summary>
    /// Null until a start time is assigned.
    /// </summary>
    public DateTime? StartExecutionTime
    {
      get
      {
        return _startExecutionTime;
      }

      set
      {
        SetValue(ref _startExecutionTime, value, () => StartExecutionTime);
      }
    }

    public DateTime? EndExecutionTime
    {
      get
      {
        return _endExecutionTime;
      }

      set
      {
        SetValue(ref _endExecutionTime, value, () => EndExecutionTime);
      }
    }
  }
}
