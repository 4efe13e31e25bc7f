/*
 * Internal names for twelve specification settings, numbered 0 to 11, covering global and submodel
 * levels, paths, prefixes, tolerance and node matching.
 */
namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    internal enum SpecifyCategory
    {
        GlobalTopLevel,
        GlobalModelPath,
        GlobalModelPrefix,
        SubModelTopLevel,
        SubModelPath,
        SubModelPrefix,
        CoordinateTolerance,
        MatchingOfNodes,
        Mix3And6DoF,
        ExcludeInSearch,
        SuperelementScopeGlobalModel,
        SuperelementTableGlobalModel
    }
}
