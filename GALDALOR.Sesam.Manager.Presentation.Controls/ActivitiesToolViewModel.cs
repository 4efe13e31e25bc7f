/*
 * Builds the four lists shown in the applications toolbox. One Sequence control-flow entry and two
 * custom entries are fixed. The Sesam entries are the default applications from the application
 * service whose names are in the supported list. User templates are parsed from "*.template" files
 * in the folder set in the preferences. Refresh rebuilds only the Sesam list. Each
 * UserDefineActivityTemplateAddedMessage rereads the whole template folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;
using GALDALOR.Commons.ComponentModel;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public sealed class ActivitiesToolViewModel : ToolViewModel
	{
		// sesam application services provider
		private readonly ISesamApplicationService _sesamApplicationService;

		// application options provider
		private readonly IApplicationPreferences _applicationPreferences;

		/// <summary>
		/// The control-flow and custom lists are filled once in the constructor and never changed
		/// afterwards.
		/// </summary>
		private readonly ObservableRangeCollection<ActivityTemplate> _controlFlows =
			new ObservableRangeCollection<ActivityTemplate>();

		private readonly ObservableRangeCollection<ActivityTemplate> _sesamApplications =
			new ObservableRangeCollection<ActivityTemplate>();

		private readonly ObservableRangeCollection<ActivityTemplate> _customApplications =
			new ObservableRangeCollection<ActivityTemplate>();

		private readonly ObservableRangeCollection<UserDefinedActivityTemplate> _userDefinedActivities =
			new ObservableRangeCollection<UserDefinedActivityTemplate>();

		public override string Uid {
			get { return "applications"; }
		}

		public ObservableRangeCollection<ActivityTemplate> ControlFlows
		{
			get { return _controlFlows; }
		}

		public ObservableRangeCollection<ActivityTemplate> SesamApplications {
			
			get { return _sesamApplications; }
		}

		public ObservableRangeCollection<ActivityTemplate> CustomApplications
		{
			get { return _customApplications; }
		}

		public ObservableRangeCollection<UserDefinedActivityTemplate> UserDefinedActivities {
			get { return _userDefinedActivities; }
		}

		public ActivitiesToolViewModel(IEventAggregator eventAggregator, ISesamApplicationService sesamApplicationService,
										IApplicationPreferences applicationPreferences)
		{
			// Both services must be stored before the calls below, because
			// GetSupportedSesamApplications and LoadUserDefinedTemplates read them.
			_sesamApplicationService = sesamApplicationService;
			_applicationPreferences = applicationPreferences;

			// add control flows
			_controlFlows.Add(new ActivityTemplate("Sequence", "Sequence contains other applications",
				typeof(CompositeActivity).Name, "Sequence"));

			// add Sesam applications from AVM
			_sesamApplications.AddRange(GetSupportedSesamApplications());

			// add custom applications
			_customApplications.Add(new ActivityTemplate("General", "General for non-Sesam applications",
				typeof(GeneralActivity).Name, typeof(GeneralActivity).Name));

			_customApplications.Add(new ActivityTemplate("JsImport", "JsImport for executing Js commands",
				typeof(JsImportActivity).Name, typeof(JsImportActivity).Name));

			// A missing folder or unreadable files leave the user list empty or partial;
			// construction still succeeds.
			LoadUserDefinedTemplates();

			// Without an aggregator the user list keeps whatever was loaded here and never
			// reloads.
			if (eventAggregator != null)
			{
				eventAggregator.Subscribe<UserDefineActivityTemplateAddedMessage>(
					HandleUserDefinedActivityTemplateAdded);
			}


			Title = "Applications";
		}


		public void Refresh()
		{
			// Queries the service again and swaps the Sesam list's contents for the new result;
			// the other three lists are untouched.
			_sesamApplications.ReplaceRange(GetSupportedSesamApplications());
		}

		private static string GetSesamApplicationDescription(GALDALOR.ApplicationVersionManager.Core.Application app)
		{
			// For example, VersionNumber "2.1" with Platform "64" gives "Default version in AVM:
			// 2.1 (64-bit)"; a null or empty Platform drops the bracketed part.
			return String.Format("Default version in AVM: {0}{1}", app.VersionNumber,
									String.IsNullOrEmpty(app.Platform) ? String.Empty : " (" + app.Platform + "-bit)");
		}

		private IEnumerable<ActivityTemplate> GetSupportedSesamApplications()
		{
			// The LINQ query is lazy, so the service is read when AddRange or ReplaceRange
			// enumerates it, not when this method returns.
			var sesamApplicationActivities =
				_sesamApplicationService.Applications.Where(
					app => app.IsDefault && ApplicationNames.SupportedSesamApplications.Contains(app.Name))
				.Select(app => {
					// An app named "X" gets base type and instance name "XActivity";
					// ActivityTemplate.Icon strips "Activity" again to look up the icon for "X".
					var activityName = app.Name + "Activity";
					return new ActivityTemplate(app.Name,
							GetSesamApplicationDescription(app),
							activityName,
							activityName);
				});

			return sesamApplicationActivities;
		}

		private void LoadUserDefinedTemplates()
		{
			// Clearing first means each reload replaces the list instead of appending duplicates.
			_userDefinedActivities.Clear();

			var templatesDir = new DirectoryInfo(_applicationPreferences.UserDefinedTemplatePath);
			if (!templatesDir.Exists) return;

			foreach (var file in templatesDir.EnumerateFiles("*.template")) {
				UserDefinedActivityTemplate template = null;
				try
				{
					// Any read or parse failure, such as a missing required element, skips that
					// file silently and moves on to the next.
					template = UserDefinedActivityTemplate.FromXml(File.ReadAllText(file.FullName));
				}
				catch (Exception)
				{
					continue;
				}

				if (template != null)
				{
					_userDefinedActivities.Add(template);
				}
			}
		}

		/// <summary>
		/// The message content is ignored; the whole folder is reread.
		/// </summary>
		private void HandleUserDefinedActivityTemplateAdded(UserDefineActivityTemplateAddedMessage message) {
			LoadUserDefinedTemplates();
		}
	}
}
