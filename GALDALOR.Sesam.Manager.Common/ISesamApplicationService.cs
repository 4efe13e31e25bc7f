/*
 * Exposes the applications found by the version manager and their manuals, with lookups by
 * application name; Refresh is declared for reloading both lists.
 */
using System.Collections.Generic;
using GALDALOR.ApplicationVersionManager.Core;

namespace GALDALOR.Sesam.Manager.Common
{
    public interface ISesamApplicationService
    {
        IEnumerable<Application> Applications { get; }

        IEnumerable<ApplicationDocument> ApplicationDocuments { get; }

        IEnumerable<Application> FindApplications(string name);

        Application GetDefaultApplication(string name);

        Application GetLatestApplication(string name);

        void Refresh();
    }
}
