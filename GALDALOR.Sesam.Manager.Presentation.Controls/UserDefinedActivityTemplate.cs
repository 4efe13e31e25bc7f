/*
 * Describes a user-saved activity template that is stored as XML. FromXml reads eight child
 * elements of the root, and ToXml writes the same eight names under a UserDefinedActivityTemplate
 * element. Properties are set only through the constructor. Icon is derived from BaseType in the
 * same way as ActivityTemplate.
 */
using System;
using System.Xml.Linq;
using System.Windows.Media;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public class UserDefinedActivityTemplate : Observable
	{
		public UserDefinedActivityTemplate(string name, string version, string description, string baseType, string newInstanceName, string creationScript,
			string preExecuteScript, string postExecuteScript)
		{
			Name = name;
			Version = version;
			Description = description;
			BaseType = baseType;
			NewInstanceName = newInstanceName;
			CreationScript = creationScript;
			PreExecuteScript = preExecuteScript;
			PostExecuteScript = postExecuteScript;
		}

		public string Name { get; private set; }

		public string Version { get; private set; }

		public string Description { get; private set; }

		public string BaseType { get; private set; }

		public string NewInstanceName { get; private set; }

		public string CreationScript { get; private set; }

		public string PreExecuteScript { get; private set; }

		public string PostExecuteScript { get; private set; }

		public ImageSource Icon
		{
			get {
				// For example, BaseType "GeneralActivity" looks up the icon for "General".
				return SesamIconProvider.GetSesamApplicationIcon(BaseType.Replace("Activity", String.Empty));
			}
		}

		public static UserDefinedActivityTemplate FromXml(string content) {
			// The root element's name is not checked; any root with the expected children is
			// accepted.
			var root = XElement.Parse(content);
			// Name, Version, BaseType and NewInstanceName are read through .Value, so a missing
			// one throws. The other four use a string cast and come back null when absent.
			var template = new UserDefinedActivityTemplate(
				name: root.Element("Name").Value,
				version: root.Element("Version").Value,
				description: (string)root.Element("Description"),
				baseType: root.Element("BaseType").Value,
				newInstanceName: root.Element("NewInstanceName").Value,
				creationScript: (string) root.Element("CreationScript"),
				preExecuteScript: (string)root.Element("PreExecuteScript"),
				postExecuteScript: (string)root.Element("PostExecuteScript")
			);

			return template;
		}

		public XElement ToXml() {
			// Element names match those FromXml reads. A null property becomes an empty element
			// here, so after a round trip it reads back as "" rather than null.
			var element = new XElement("UserDefinedActivityTemplate");
			element.Add(new XElement("Name", Name));
			element.Add(new XElement("Version", Version));
			element.Add(new XElement("Description", Description));
			element.Add(new XElement("BaseType", BaseType));
			element.Add(new XElement("NewInstanceName", NewInstanceName));
			element.Add(new XElement("CreationScript", CreationScript));
			element.Add(new XElement("PreExecuteScript", PreExecuteScript));
			element.Add(new XElement("PostExecuteScript", PostExecuteScript));

			return element;
		}
	}
}
