/*
 * Node matching choices start at 1, so NodeToNode is 2 and 0 names no member.
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public enum NodesMatchingType
    {
        NodeToElement = 1,
        NodeToNode
    }
}
