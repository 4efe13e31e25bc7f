/*
 * Length units numbered 0 to 4; @in escapes the in keyword.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public enum Length
    {
        cm,
        ft,
        @in,
        mm,
        m
    }
}
