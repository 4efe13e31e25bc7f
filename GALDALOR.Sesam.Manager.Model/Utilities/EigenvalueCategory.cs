/*
 * Internal names for four eigenvalue setting categories, numbered 0 to 3.
 */
namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    internal enum EigenvalueCategory
    {
        EarthquakeAnalysis,
        EigenvalueSolver,
        NumberOfModes,
        Shift
    }
}
