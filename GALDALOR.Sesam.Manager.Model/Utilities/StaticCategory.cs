/*
 * Internal names for six static analysis setting categories, numbered 0 to 5.
 */
namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    internal enum StaticCategory
    {
        DataCheckOnly,
        StaticEquationSolver,
        PileSoilInteraction,
        CenterOfGravity,
        PrintReaction,
        StoreForPostprocessing
    }
}
