/*
 * Two static equation solver choices, Multifront (0) and SuperMatrix (1).
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public enum StaticEquationSolver
    {
        Multifront,
        SuperMatrix
    }
}
