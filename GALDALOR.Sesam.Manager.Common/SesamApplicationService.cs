/*
 * Keeps an in-memory list of the applications reported by AppVersionServiceLocator and a list of
 * the PDF manuals found under their install folders. The constructor and Refresh both load the
 * applications first and then the manuals, because the manual scan walks the freshly loaded
 * application list. Lookups match names exactly and case-sensitively. GetLatestApplication picks
 * the highest version and breaks ties by platform. Both lists are cleared and refilled in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GALDALOR.ApplicationVersionManager.Core;

namespace GALDALOR.Sesam.Manager.Common
{
    public class SesamApplicationService : ISesamApplicationService
    {
        private readonly List<Application> _applications = new List<Application>();

        private readonly List<ApplicationDocument> _applicationDocuments = new List<ApplicationDocument>();

        public SesamApplicationService()
        {
            LoadApplications();
            LoadApplicationManuals();
        }

        public IEnumerable<Application> Applications
        {
            get
            {
                // Returns the live list, not a copy, so its contents change on Refresh.
                return _applications;
            }
        }

        public IEnumerable<ApplicationDocument> ApplicationDocuments
        {
            get
            {
                return _applicationDocuments;
            }
        }

        public IEnumerable<Application> FindApplications(string name)
        {
            // Deferred query that is evaluated against whatever the list holds when it is
            // enumerated.
            return _applications.Where(app => app.Name.Equals(name));
        }

        public Application GetDefaultApplication(string name)
        {
            // Returns default when no application of that name is flagged IsDefault.
            return _applications.FirstOrDefault(app => app.Name.Equals(name) && app.IsDefault);
        }

        public Application GetLatestApplication(string name)
        {
            var comparer = new ApplicationComparer();
            var applications = _applications.Where(app => app.Name.Equals(name));
            // With no match this is default and the loop below does not run.
            var result = applications.FirstOrDefault();
            foreach (var application in applications)
            {
                // The first match compares equal to itself and is kept. After that, only a
                // strictly greater match replaces the result, so among full ties the earliest in
                // the list wins.
                if (comparer.Compare(application, result) > 0)
                {
                    result = application;                   
                }
            }
            
            return result;
        }

        public void Refresh()
        {
            LoadApplications();
            LoadApplicationManuals();
        }

        private void LoadApplications()
        {
            // Reloads the locator before searching so that FindAllApplications works on a fresh
            // state.
            AppVersionServiceLocator.Default.Reload(false);
            var result = AppVersionServiceLocator.Default.AppVersionSearcher.FindAllApplications();
            // The list is cleared only after the search returns, so a search that throws leaves
            // the old list intact.
            _applications.Clear();
            _applications.AddRange(result);
        }

        private void LoadApplicationManuals()
        {
            var sw = Stopwatch.StartNew();
            _applicationDocuments.Clear();
            // Only applications whose Category is Sesam or Component, ignoring case, are scanned
            // for manuals.
            foreach (var application in Applications.Where(x => string.Equals(x.Category, "Sesam", StringComparison.OrdinalIgnoreCase) || 
                                                                string.Equals(x.Category, "Component", StringComparison.OrdinalIgnoreCase)))
            {
                SearchApplicationManuals(application);
            }

            sw.Stop();
        }

        private void SearchApplicationManuals(Application application)
        {
            // Applications whose install folder is missing are skipped without an error.
            if (!Directory.Exists(application.InstallDir))
            {
                return;
            }

            // Every PDF in the install folder and all its subfolders becomes one document.
            foreach (var filePath in Directory.EnumerateFiles(
                application.InstallDir,
                "*.pdf",
                SearchOption.AllDirectories))
            {
                // For example, Platform 64 gives "64 bit"; ProductType and VersionNumber are
                // joined with no separator.
                var appDoc = new ApplicationDocument
                {
                    ApplicationName = application.Name, 
                    Platform = string.Format("{0} bit", application.Platform), 
                    VersionNumber = string.Format("{0}{1}", application.ProductType, application.VersionNumber), 
                    FilePath = filePath
                };
                _applicationDocuments.Add(appDoc);
            }
        }

        /// <summary>
        /// Orders by VersionComparer on the version numbers, then by platform string with the
        /// invariant culture when the versions tie.
        /// </summary>
        private class ApplicationComparer : IComparer<Application>
        {
            public int Compare(Application x, Application y)
            {
                var result = VersionComparer.CompareVersion(x.VersionNumber, y.VersionNumber);
                if (result == 0)
                {
                    return string.Compare(x.Platform, y.Platform, StringComparison.InvariantCulture);                    
                }

                return result;
            }
        }
    }
}
