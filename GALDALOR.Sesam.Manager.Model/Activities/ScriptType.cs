/*
 * Two script kinds, PreExecute (0) and PostExecute (1).
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public enum ScriptType
    {
        PreExecute,
        PostExecute
    }
}
