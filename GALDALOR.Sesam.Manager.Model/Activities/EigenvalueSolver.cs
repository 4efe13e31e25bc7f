/*
 * Four eigenvalue solver choices, numbered 0 to 3 in declared order.
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public enum EigenvalueSolver
    {
        Householder,
        Lanczos,
        Subspace,
        MultifrontLanczos
    }
}
