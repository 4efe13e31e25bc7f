/*
 * Force unit choices numbered 0 to 5 in listed order, with kgf first.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public enum Force
    {
        kgf,
        kipf,
        kN,
        lbf,
        MN,
        N
    }
}
