/*
 * Pairs one piece of script text with its block kind, as produced by SplitScript and consumed by
 * Execute.
 */
namespace GALDALOR.Sesam.Manager.Model.Script
{
    public class ScriptBlock
    {
        public ScriptManager.ScriptType Type { get; private set; }
        public string Script { get; private set; }

        public ScriptBlock(ScriptManager.ScriptType type, string script)
        {
            Type = type;
            Script = script;
        }
    }
}
