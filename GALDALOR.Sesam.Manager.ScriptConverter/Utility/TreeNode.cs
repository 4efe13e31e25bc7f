/*
 * Plain data node holding child nodes, a value, a keyword flag and the Behavior matched at that
 * node.
 */
namespace GALDALOR.Sesam.Manager.ScriptConverter.Utility
{
    public class TreeNode
    {
        public System.Collections.Generic.IList<TreeNode> NextLevel { get; set; }

        public object Value { get; set; }

        public bool IsKeyword { get; set; }

        public Core.Behavior MatchedBehavior { get; set; }
    }
}
