// Stands in for the maker's GALDALOR.ApplicationVersionManager.Core service interfaces (the installed-version registry).
using System.Collections.Generic;

namespace GALDALOR.ApplicationVersionManager.Core
{
    public interface IAppVersionService
    {
        IAppVersionSearcher AppVersionSearcher { get; }

        /// <summary>Reads the installation records again; with keepLoaded, only if they were not read yet.</summary>
        void Reload(bool keepLoaded);
    }

    public interface IAppVersionSearcher
    {
        IEnumerable<Application> FindAllApplications();
    }
}
