/*
 * Fixed message texts and one date pattern for file copy, move and delete operations. The messages
 * with {0} are composite format strings that take one argument, such as a directory, file or
 * date-time text. The others are complete sentences used as they are.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    /// <summary>
    /// Defines some constants used within this library.
    /// </summary>
    public static class FileManagerConstants
    {
        /// <summary>
        /// The {0} slot takes one path, so string.Format with no argument throws a FormatException.
        /// </summary>
        public const string DirectoryNotFoundMessage = @"The directory '{0}' is not found.";
        public const string FileNotFoundMessage = @"The file '{0}' is not found.";
        public const string SourceFolderEmptyMessage = @"The source folder should not be empty.";
        public const string DestinationFolderEmptyMessage = @"The destination folder should not be empty.";
        /// <summary>
        /// The {0} slot takes the date-time text that could not be read.
        /// </summary>
        public const string InvalidTimeFormatMessage = @"The format of date time '{0}' is invalid.";
        public const string SourceSameWithDestinationMessage = @"The source folder should not be the same with destination folder.";

        /// <summary>
        /// HH is the 24-hour clock, so an evening hour shows as 21, not 09; the pattern has no time
        /// zone or fractional seconds.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public const string NotSupportedWildcardUsageMessage = @"The wildcard usage is not supported. You can only add or remove prefix.";
        public const string NotSupportedRelativePathMessage = @"The relative path is not supported, no root directory is found.";

        public const string SourceHasNoFileNameMessage = @"The source file name is not specified.";
        public const string ExtensionNotSpecifiedMessage = @"The extension of source or destination should not be empty.";
        public const string ExtensionNotSameMessage = @"The extension of source and destination should be the same.";
    }
}
