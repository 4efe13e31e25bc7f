/*
 * Tag strings that name recent-file groups; the fields are static but not readonly, so any code
 * can reassign them.
 */
namespace GALDALOR.Sesam.Manager.Common
{
    public static class RecentFileTags
    {
        public static string ImportJs = "ImportJs";
        public static string ExportJs = "ExportJs";

        public static string ImportXml = "ImportXml";
        public static string ExportXml = "ExportXml";

        public static string ImportZip = "ImportZip";
        public static string ExportZip = "ExportZip";
        public static string ImportJnl = "ImportJnl";
    }
}
