/*
 * Describes the prompt that asks which file to keep when a source file meets an existing target
 * file, and whether that answer applies to all later conflicts.
 */
namespace GALDALOR.Sesam.Manager.Common
{
    public delegate KeepDialogResult ShowOverwriteKeepDialog(string directory, string fileName, string newFile);

    public interface IOverwriteFileDialogService
    {
        KeepDialogResult ShowDialog(string title, string sourceFile, string targetFile);
    }

    public enum KeepDialogResult
    {
        None,
        KeepNewOnly,
        KeepOld,
        KeepBoth,
        KeepNewOnlyForAll,
        KeepOldForAll,
        KeepBothForAll,

        // The model's and the UI's names for the same answers.
        Yes = KeepNewOnly,
        Copy = KeepNewOnly,
        No = KeepOld,
        Keep = KeepOld,
        CoverAll = KeepNewOnlyForAll,
        YesToAll = KeepNewOnlyForAll,
        CopyAlways = KeepNewOnlyForAll,
        Never = KeepOldForAll,
        /// <summary>
        /// UntilActionCancelled has the same value as None, the zero value.
        /// </summary>
        UntilActionCancelled = None
    }
}
