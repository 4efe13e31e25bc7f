/*
 * Two submodel analysis choices, Specify (0) and UserDefined (1).
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public enum SubmodAnalysisType
    {
        Specify,
        UserDefined
    }
}
