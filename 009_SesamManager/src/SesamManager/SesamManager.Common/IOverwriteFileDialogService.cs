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
        KeepBothForAll
    }
}
