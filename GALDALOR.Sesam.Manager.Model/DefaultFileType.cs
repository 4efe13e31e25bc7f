/*
 * Default file types SIF 0, SIN 1, SIU 2, unlike SestraFileType's order.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public enum DefaultFileType
    {
        SIF,
        SIN,
        SIU
    }
}
