// Stands in for the maker's application-version service: reads the installed Sesam programs from the settings file
//   <Applications><Application Name="GeniE" VersionNumber="7.1-02" Platform="64" ExeFilePath="..." InstallDir="..."
//                              IsDefault="true" Category="Sesam" ProductType="V" /></Applications>
// (relative paths are taken from the settings file's folder; InstallDir defaults to the exe's folder).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using log4net;

namespace GALDALOR.ApplicationVersionManager.Core
{
    internal class AppVersionService : IAppVersionService, IAppVersionSearcher
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AppVersionService));

        private List<Application> _applications;

        public IAppVersionSearcher AppVersionSearcher
        {
            get { return this; }
        }

        public void Reload(bool keepLoaded)
        {
            if (!keepLoaded || _applications == null)
            {
                _applications = Load(AppVersionServiceLocator.SettingsFile);
            }
        }

        public IEnumerable<Application> FindAllApplications()
        {
            Reload(true);
            return _applications.ToList();
        }

        private static List<Application> Load(string settingsFile)
        {
            if (string.IsNullOrEmpty(settingsFile) || !File.Exists(settingsFile))
            {
                Log.WarnFormat("No application version settings file ('{0}'): no installed applications.", settingsFile);
                return new List<Application>();
            }

            var dir = Path.GetDirectoryName(Path.GetFullPath(settingsFile));
            return XDocument.Load(settingsFile).Root.Elements("Application").Select(e =>
            {
                var exe = (string)e.Attribute("ExeFilePath");
                exe = string.IsNullOrEmpty(exe) ? exe : Path.Combine(dir, exe);
                var installDir = (string)e.Attribute("InstallDir");
                return new Application
                {
                    Name = (string)e.Attribute("Name"),
                    VersionNumber = (string)e.Attribute("VersionNumber"),
                    Platform = (string)e.Attribute("Platform"),
                    ExeFilePath = exe,
                    InstallDir = string.IsNullOrEmpty(installDir) ? Path.GetDirectoryName(exe) : Path.Combine(dir, installDir),
                    IsDefault = (bool?)e.Attribute("IsDefault") ?? false,
                    Category = (string)e.Attribute("Category"),
                    ProductType = (string)e.Attribute("ProductType")
                };
            }).ToList();
        }
    }
}
