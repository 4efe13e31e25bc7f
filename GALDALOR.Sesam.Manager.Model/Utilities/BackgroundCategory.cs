/*
 * Internal names for three background setting categories, numbered 0 to 2.
 */
namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    internal enum BackgroundCategory
    {
        NumberOfParallelRuns,
        RunSelectedOnly,
        ResultsFile
    }
}
