/*
 * Tests SesamApplicationService against a temporary AVM settings file listing GeniE and Sestra
 * installs. The constructor keeps the locator's settings file path, and Dispose restores it and
 * reloads, so later tests in the collection see the previous settings again.
 */
using System;
using System.IO;
using System.Linq;
using GALDALOR.ApplicationVersionManager.Core;
using GALDALOR.Sesam.Manager.Common;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Common
{
    // The AVM stand-in's settings file is process-wide: these tests run in the model's collection and put it back.
    [Collection("Model")]
    public class SesamApplicationServiceTests : IDisposable
    {
        /// <summary>
        /// The placeholders are name, version, platform, exe path and IsDefault; the other
        /// attributes are fixed.
        /// </summary>
        private const string Entry = "<Application Name='{0}' VersionNumber='{1}' Platform='{2}' ExeFilePath='{3}' IsDefault='{4}' Category='Sesam' ProductType='V' />";

        private readonly string _previousSettingsFile = AppVersionServiceLocator.SettingsFile;
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SesamAvm" + Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            AppVersionServiceLocator.SettingsFile = _previousSettingsFile;
            AppVersionServiceLocator.Default.Reload(false);
            Directory.Delete(_dir, true);
        }

        private static string WriteSettings(string dir, params string[] entries)
        {
            var file = Path.Combine(dir, "Applications.xml");
            File.WriteAllText(file, "<Applications>" + string.Concat(entries) + "</Applications>");
            return file;
        }

        [Fact]
        public void ListsTheInstalledApplicationsAndChoosesDefaultLatestAndManuals()
        {
            // The manual sits in the folder of the 64-bit 6.10-01 entry's exe path, below the
            // folder that also holds the settings file.
            var genie = Directory.CreateDirectory(Path.Combine(_dir, "GeniE", "V6.10-01")).FullName;
            File.WriteAllText(Path.Combine(genie, "GeniE_UM.pdf"), "%PDF");
            AppVersionServiceLocator.SettingsFile = WriteSettings(_dir,
                string.Format(Entry, "GeniE", "6.9-05", "64", "GeniE/V6.9-05/GeniE.exe", "true"),
                string.Format(Entry, "GeniE", "6.10-01", "32", "GeniE/V6.10-01_32/GeniE.exe", "false"),
                string.Format(Entry, "GeniE", "6.10-01", "64", "GeniE/V6.10-01/GeniE.exe", "false"),
                string.Format(Entry, "Sestra", "10.2-00", "64", "Sestra/sestra.exe", "true"));
            var service = new SesamApplicationService();

            Assert.Equal(4, service.Applications.Count());
            Assert.Equal(3, service.FindApplications("GeniE").Count());
            // 6.9-05 is the default because its IsDefault is true, though it is not the newest.
            Assert.Equal("6.9-05", service.GetDefaultApplication("GeniE").VersionNumber);
            var latest = service.GetLatestApplication("GeniE");
            // 6.10-01 beats 6.9-05, so versions compare by number, not as text where "6.10" sorts
            // before "6.9"; of the two 6.10-01 entries the 64-bit one is expected.
            Assert.Equal(new[] { "6.10-01", "64" }, new[] { latest.VersionNumber, latest.Platform });
            var manual = service.ApplicationDocuments.Single();
            // The document reports the version folder name "V6.10-01" and the platform as "64
            // bit".
            Assert.Equal(new[] { "GeniE", "V6.10-01", "64 bit", "GeniE_UM.pdf" }, new[] { manual.ApplicationName, manual.VersionNumber, manual.Platform, manual.FileName });
        }
    }
}
