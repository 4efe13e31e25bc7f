/*
 * Internal names for tolerant modelling and for the force, length and temperature units.
 */
namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    internal enum UnitsCategory
    {
        EnableTolerantModelling,
        ForceUnit,
        LengthUnit,
        TemperatureUnit
    }
}
