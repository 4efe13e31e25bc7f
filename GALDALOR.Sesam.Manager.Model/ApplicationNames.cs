/*
 * Holds static lookups that classify Sesam application names. The supported list is read once from
 * the exe configuration and cached. The other checks compare a name, ignoring case, against fixed
 * groups of SesamApplication values. They decide whether an application needs no workspace, needs
 * a special one (only Sima, which uses its install directory), or belongs to the Facelt or Safein
 * group.
 */
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System;
using GALDALOR.ApplicationVersionManager.Core;

namespace GALDALOR.Sesam.Manager.Model
{
    public static class ApplicationNames
    {
        /// <summary>
        /// Filled on the first read of SupportedSesamApplications and reused afterwards, so later
        /// config changes are not seen, and any change a caller makes to the list is seen by every
        /// later reader.
        /// </summary>
        private static List<string> _supportedSesamApplications;
        public static List<string> SupportedSesamApplications
        {
            get
            {
                return _supportedSesamApplications ?? (_supportedSesamApplications = GetSupportedSesamApplications());
            }
        }

        /// <summary>
        /// Calling this directly rereads the config and bypasses the cache.
        /// </summary>
        public static List<string> GetSupportedSesamApplications()
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var sesamApplicationsSection = (AppSettingsSection)configuration.GetSection("supportedSesamApplications");
            // Returns the section's values in key order and drops the keys. If the section is
            // missing, the cast yields null and this line throws; a section of another type fails
            // the cast.
            return sesamApplicationsSection.Settings.AllKeys.Select(key => sesamApplicationsSection.Settings[key].Value).ToList();
        }

        public static bool NoNeedToSpecifyWorkspace(string application)
        {
            var noWorkspace = new[]
                                  {
                                      SesamApplication.Sima,
                                      SesamApplication.HydroD, 
                                      SesamApplication.DeepC,
                                      SesamApplication.FatigueManager
                                  };

            // The match ignores case, so "hydrod" or "FATIGUEMANAGER" match; null or unknown names
            // give false.
            return noWorkspace.Any(app => string.Compare(app.ToString(), application, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public static bool NeedToUseSpecialWorkspace(Application application, ref string workspace)
        {
            // Cleared first, so callers get an empty workspace whenever false is returned.
            workspace = string.Empty;
            if (string.Equals(application.Name, SesamApplication.Sima.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                // Sima uses its install directory as the workspace.
                workspace = application.InstallDir;
                return true;
            }
            return false;
        }

        public static bool IsFaceltOrSafeinProgrames(string application)
        {
            // Both groups are matched the same way, ignoring case, and a name in neither group
            // gives false.
            return IsFaceltProgrames(application) || IsSafeinProgrames(application);
        }

        private static bool IsFaceltProgrames(string application)
        {
            var faceltApps = new[]
                                 {
                                     SesamApplication.Cutres,
                                     SesamApplication.Framework,
                                     SesamApplication.Postresp,
                                     SesamApplication.Stofat
                                 };
            return faceltApps.Any(app => string.Compare(app.ToString(), application, StringComparison.OrdinalIgnoreCase) == 0);
        }

        private static bool IsSafeinProgrames(string application)
        {
            var safeinApps = new[]
                                 {
                                     SesamApplication.Platework, 
                                     SesamApplication.Postresp_time,
                                     SesamApplication.Presel,
                                     SesamApplication.Prepost
                                 };
            return safeinApps.Any(app => string.Compare(app.ToString(), application, StringComparison.OrdinalIgnoreCase) == 0);
        }
    }
}
