/*
 * Three scope choices for global model superelements: All (0), Include (1), Exclude (2).
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public enum SuperelementScopeGlobalModel
    {
        All,
        Include,
        Exclude
    }
}
