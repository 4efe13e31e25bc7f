/*
 * Two graphic driver choices, Hardware (0) and Software (1).
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public enum GraphicDriver
    {
        Hardware,
        Software
    }
}
