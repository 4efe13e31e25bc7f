// Stands in for the maker's GALDALOR.ApplicationVersionManager.Core.AppVersionServiceLocator. The installation records
// are a settings file named by the appSetting "ApplicationVersionSettingsFile" (relative to the program folder).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GALDALOR.ApplicationVersionManager.Core
{
    public static class AppVersionServiceLocator
    {
        public const string SettingsFileSetting = "ApplicationVersionSettingsFile";

        private static readonly IAppVersionService _default = new AppVersionService();

        private static string _settingsFile;

        public static IAppVersionService Default
        {
            get { return _default; }
        }

        /// <summary>The settings file read by Reload: the appSetting unless set here.</summary>
        public static string SettingsFile
        {
            get { return _settingsFile ?? ReadAppSetting(); }
            set { _settingsFile = value; }
        }

        private static string ReadAppSetting()
        {
            var configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (string.IsNullOrEmpty(configFile) || !File.Exists(configFile))
            {
                return null;
            }

            var setting = XDocument.Load(configFile).Root?.Element("appSettings")?.Elements("add")
                .FirstOrDefault(e => (string)e.Attribute("key") == SettingsFileSetting);
            var value = (string)setting?.Attribute("value");
            return string.IsNullOrWhiteSpace(value) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, value);
        }
    }
}
