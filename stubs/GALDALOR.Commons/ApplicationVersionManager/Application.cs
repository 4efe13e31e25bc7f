// Stands in for the maker's GALDALOR.ApplicationVersionManager.Core.Application: one installed program version.
namespace GALDALOR.ApplicationVersionManager.Core
{
    public class Application
    {
        public string Name { get; set; }

        public string VersionNumber { get; set; }

        public string Platform { get; set; }

        public string ExeFilePath { get; set; }

        public string InstallDir { get; set; }

        public bool IsDefault { get; set; }

        public string Category { get; set; }

        public string ProductType { get; set; }
    }
}
