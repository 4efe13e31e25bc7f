/*
 * Holds one fixed toolbox entry: its display name, description, activity type name and
 * new-instance name. The icon is derived from the type name.
 */
using System;
using System.Windows;
using System.Windows.Media;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Presentation.Controls 
{
	public class ActivityTemplate
	{
		public ActivityTemplate(string name, string description, string baseType, string newInstanceName)
		{
			Name = name;
			Description = description;
			BaseType = baseType;
			NewInstanceName = newInstanceName;
		}

		public string Name { get; set; }

		public string Description { get; set; }

		public string NewInstanceName { get; set; }

		public string BaseType { get; set; }

		public ImageSource Icon {
			get {
				// "CompositeActivity" maps to the Sequence icon. Other names lose every "Activity"
				// substring, so "GeneralActivity" looks up "General".
				if (this.BaseType == "CompositeActivity") {
					return SesamIconProvider.GetSesamApplicationIcon(SesamApplication.Sequence);
				}

				return SesamIconProvider.GetSesamApplicationIcon(BaseType.Replace("Activity", String.Empty));
			}
		}
	}
}
