/*
 * Internal script setting names, each with a Disable entry just before its pre- or post-execute
 * script entry.
 */
namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    internal enum ScriptCategory
    {
        DisablePreExecuteScript,
        PreExecuteScript,
        DisablePostExecuteScript,
        PostExecuteScript
    }
}
