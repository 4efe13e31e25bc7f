/*
 * Holds the global Options in memory and keeps them in the GlobalSettings element of the
 * recent-jobs file named by the application preferences. The constructor creates or upgrades that
 * file, then loads options from it, keeping Options.Default when the element is missing or
 * unreadable. Save replaces the in-memory options, rewrites the element, and notifies other
 * components through the event aggregator when the recent-jobs count changed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using GALDALOR.Sesam.Manager.Common;
using log4net;

namespace GALDALOR.Sesam.Manager.Model
{
    public class OptionsService : IOptionsService
    {
        public const int DefaultRecentJobsCount = 8;
        public const Force DefaultForceUnit = Force.N;
        public const Temperature DefaultTemperatureUnit = Temperature.delC;
        public const Length DefaultLengthUnit = Length.m;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IEventAggregator _eventAggregator;
        private readonly string _optionsFile;

        /// <summary>
        /// Stays Options.Default until Load reads a valid GlobalSettings element.
        /// </summary>
        private Options _options = Options.Default;

        public OptionsService(IApplicationPreferences applicationPreferences, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _optionsFile = applicationPreferences.RecentJobsFile;
            // Runs before Load so the file exists and has been upgraded by the time it is read.
            DataAccessUtility.EnsureRecentJobsFile(applicationPreferences.RecentJobsFile);
            Load();
        }

        public Options Retrieve()
        {
            return _options;
        }

        public void Save(Options options)
        {
            // Captures the old count before replacing the options, for comparison afterwards.
            var previewsCount = _options.ShowRecentJobsCount;
            _options = options;

            SaveOptionsFile();

            // The message goes out only when the count differs, for example 8 changed to 10.
            // Changing only the units publishes nothing.
            if(previewsCount != options.ShowRecentJobsCount) _eventAggregator.Publish(new RecentJobsChangedMessage());
        }

        private void SaveOptionsFile()
        {
            // When the file is missing, it is recreated from defaults and the method returns
            // without calling UpdateOptionsFile.
            if (!File.Exists(_optionsFile))
            {
                DataAccessUtility.CreateDefaultRecentJobsFile(_optionsFile);
                return;
            }

            UpdateOptionsFile();
        }

        private void UpdateOptionsFile()
        {
            var document = XDocument.Load(_optionsFile);
            var manager = document.Element(XName.Get("SesamManager"));
            if (manager == null)
            {
                DataAccessUtility.CreateDefaultRecentJobsFile(_optionsFile);
                return;
            }

            var globalSettingsNode = manager.Element(XName.Get("GlobalSettings"));
            // The old GlobalSettings element is removed and a fresh one appended, so it ends up as
            // the last child of SesamManager.
            if (globalSettingsNode != null) globalSettingsNode.Remove();
            manager.Add(_options.ToXml());
            manager.Save(_optionsFile);
        }

        private void Load()
        {
            var document = XDocument.Load(_optionsFile);
            if (document.Root == null) return;

            var globalSettings = document.Root.Element("GlobalSettings");
            if (globalSettings == null) return;

            try
            {
                // On a parse error the previous value, Options.Default, is kept.
                _options = Options.FromXml(globalSettings);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when loading global settings from '" + _optionsFile + "'.", ex);
            }
        }
    }
}
