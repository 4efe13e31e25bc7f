/*
 * Temperature units delC, delF and delK, numbered 0 to 2.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public enum Temperature
    {
        delC,
        delF,
        delK
    }
}
