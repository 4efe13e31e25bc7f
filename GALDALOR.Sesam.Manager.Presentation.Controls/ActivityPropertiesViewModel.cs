/*
 * Keeps the activity shown in the properties tool in step with aggregator messages. A selection
 * change replaces the activity. A saved job, while a composite is selected, forces a refresh. So
 * does a property change that names a target. A refresh sets the property to null and then back.
 */
using System;
using System.Windows;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	/// <summary>
	/// ActivityPropertiesViewModel exposes the currently selected activity for the properties tool. 
	/// </summary>
	public sealed class ActivityPropertiesViewModel : ToolViewModel
	{
		private readonly IEventAggregator _eventAggregator;
		private Activity _activity;

		public override string Uid {
			get { return "activityProperties"; }
		}

		public Activity SelectedActivity {
			get { return _activity; }
			set {
				SetValue(ref _activity, value, () => SelectedActivity);
			}
		}


		public ActivityPropertiesViewModel(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
			Title = "Properties";

			if (_eventAggregator != null) {
				_eventAggregator.Subscribe<CurrentActivityChangedMessage>(HandleCurrentActivityChanged);
				_eventAggregator.Subscribe<JobSavedMessage>(HandleJobSaved);
				_eventAggregator.Subscribe<ActivityPropertyChangedMessage>(HandleActivityChanged);
			}
		}

		public void Refresh() {
			var activity = SelectedActivity;

			// Force the properties grid to refresh by temporarily clearing the selected activity
			SelectedActivity = null;
			SelectedActivity = activity;
		}

		private void HandleCurrentActivityChanged(CurrentActivityChangedMessage message)
		{
			SelectedActivity = message.Activity;
		}

		private void HandleJobSaved(JobSavedMessage message) {
			// Saves refresh the grid only when a composite activity is shown; leaf selections are
			// left alone.
			if (SelectedActivity is CompositeActivity) {
				Refresh();
			}
		}

		private void HandleActivityChanged(ActivityPropertyChangedMessage message) {
			// Messages with a null Target are ignored.
			if (message.Target != null) {
				Refresh();
			}
		}
	}
}
