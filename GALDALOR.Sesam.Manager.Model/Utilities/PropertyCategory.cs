/*
 * Groups category name constants; they are compile-time constants, so their values are copied into
 * each referencing call site.
 */
namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    class PropertyCategory
    {
        public const string Default = "Default ";
        public const string General = "General";
        public const string Script = "Script";
        public const string Units = "Units";
        public const string Eigenvalue = "Eigenvalue";
        public const string Static = "Static";
        public const string Specify = "Specify";
        public const string Background = "Background";
    }
}
