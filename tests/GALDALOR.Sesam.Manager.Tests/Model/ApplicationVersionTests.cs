/*
 * Checks how an activity picks its program executable from the application list.
 * WithInstalledSestra writes a private Applications.xml with three Sestra entries and matching
 * empty exe files. It then points AppVersionServiceLocator.SettingsFile at that file, refreshes
 * ISesamApplicationService and runs the test body. Afterwards it restores the previous file and
 * refreshes again. The tests switch ProgramVersion between Default, Latest, LatestInAVM and
 * Specific and compare ExecutablePath, CommandLine and HasWarning.
 */
using System;
using System.IO;
using System.Linq;
using GALDALOR.ApplicationVersionManager.Core;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using Xunit;
using Version = GALDALOR.Sesam.Manager.Model.Version;

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    [Collection("Model")]
    public class ApplicationVersionTests
    {
        /// <summary>
        /// Format slots are {0} version, {1} platform and {2} IsDefault; the exe path is relative,
        /// and the tests expect it to resolve under the folder that holds Applications.xml.
        /// </summary>
        private const string Entry = "<Application Name='Sestra' VersionNumber='{0}' Platform='{1}' ExeFilePath='Sestra{0}_{1}/sestra.exe' IsDefault='{2}' Category='Sesam' />";

        private readonly ModelFixture _fixture;

        public ApplicationVersionTests(ModelFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>Installs three Sestra versions (10.1-00 the default, 10.3-01 the latest) for the action; then the fixture's again.</summary>
        private void WithInstalledSestra(Action<string> action)
        {
            // A new GUID-named folder per call keeps each install apart from other calls and from
            // the fixture's own files.
            var dir = Directory.CreateDirectory(Path.Combine(_fixture.Root, Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dir, "Applications.xml"), "<Applications>" + string.Format(Entry, "10.1-00", "64", "true") +
                string.Format(Entry, "10.3-01", "64", "false") + string.Format(Entry, "10.2-00", "32", "false") + "</Applications>");
            // Each entry's executable is created as an empty file so every path the list names
            // exists on disk.
            foreach (var exe in new[] { Exe(dir, "10.1-00", "64"), Exe(dir, "10.3-01", "64"), Exe(dir, "10.2-00", "32") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(exe));
                File.WriteAllText(exe, string.Empty);
            }
            // Saved before the switch and restored in finally, even when an assertion inside the
            // action throws.
            var previous = AppVersionServiceLocator.SettingsFile;
            var service = _fixture.Resolve<ISesamApplicationService>();
            AppVersionServiceLocator.SettingsFile = Path.Combine(dir, "Applications.xml");
            try
            {
                // Refresh follows the SettingsFile change so the service reads the new list; the
                // Refresh in finally reloads the list that was there before.
                service.Refresh();
                action(dir);
            }
            finally
            {
                AppVersionServiceLocator.SettingsFile = previous;
                service.Refresh();
            }
        }

        /// <summary>
        /// Mirrors Entry's ExeFilePath under dir: Exe(dir, "10.1-00", "64") gives
        /// dir\Sestra10.1-00_64\sestra.exe.
        /// </summary>
        private static string Exe(string dir, string version, string platform)
        {
            return Path.Combine(dir, "Sestra" + version + "_" + platform, "sestra.exe");
        }

        [Fact]
        public void AnActivityRunsTheDefaultTheLatestOrASpecificVersion()
        {
            WithInstalledSestra(dir =>
            {
                var job = _fixture.CreateJob();
                var sestra = _fixture.AddActivity<SestraActivity>(job, "SestraActivity1");

                // A new activity gets the IsDefault entry, 10.1-00 (64), stored as a Specific
                // version.
                Assert.Equal(new Version(VersionType.Specific, "10.1-00", "64"), sestra.ProgramVersion);
                Assert.Equal(Exe(dir, "10.1-00", "64"), sestra.ExecutablePath);
                // The list starts with the two symbolic choices, then the installed versions
                // newest first, whatever their platform and their order in the file (10.1, 10.3,
                // 10.2).
                Assert.Equal(new[] { "Default in AVM", "Latest in AVM", "10.3-01 (64)", "10.2-00 (32)", "10.1-00 (64)" }, sestra.Versions.Select(x => x.ToString()));

                sestra.ProgramVersion = new Version(VersionType.Latest);
                Assert.Equal(Exe(dir, "10.3-01", "64"), sestra.ExecutablePath);
                Assert.Equal("10.3-01 (64)", sestra.CurrentVersionDescription);
                // CommandLine begins with the resolved executable followed by a space.
                Assert.StartsWith(Exe(dir, "10.3-01", "64") + " ", sestra.CommandLine);

                sestra.ProgramVersion = new Version(VersionType.Default);
                Assert.Equal(Exe(dir, "10.1-00", "64"), sestra.ExecutablePath);

                sestra.ProgramVersion = new Version(VersionType.Specific, "10.2-00", "32");
                Assert.Equal(Exe(dir, "10.2-00", "32"), sestra.ExecutablePath);
                // An installed Specific version on the 32-bit platform raises no warning.
                Assert.False(sestra.HasWarning);
            });
        }

        [Fact]
        public void NewActivitiesFollowTheOptionsDefaultVersionAndAMissingVersionIsAWarning()
        {
            WithInstalledSestra(dir =>
            {
                var optionsService = _fixture.Resolve<IOptionsService>();
                var saved = optionsService.Retrieve();
                // A clone is changed and saved, so the untouched original can be saved back in
                // finally and later tests keep the fixture's default.
                var options = (Options)saved.Clone();
                options.DefaultProgramVersion = VersionType.LatestInAVM;
                optionsService.Save(options);
                SestraActivity sestra;
                try
                {
                    sestra = _fixture.AddActivity<SestraActivity>(_fixture.CreateJob(), "SestraActivity1");
                }
                finally
                {
                    optionsService.Save(saved);
                }

                // With the option set, the new activity stores LatestInAVM instead of a Specific
                // version, and that resolves to 10.3-01 (64).
                Assert.Equal(VersionType.LatestInAVM, sestra.ProgramVersion.Type);
                Assert.Equal(Exe(dir, "10.3-01", "64"), sestra.ExecutablePath);

                // A version not in the list sets HasWarning and empties both the executable path
                // and the command line.
                sestra.ProgramVersion = new Version(VersionType.Specific, "9.0-00", "64");
                Assert.True(sestra.HasWarning);
                Assert.Equal(string.Empty, sestra.ExecutablePath);
                Assert.Equal(string.Empty, sestra.CommandLine);
            });
        }
    }
}
