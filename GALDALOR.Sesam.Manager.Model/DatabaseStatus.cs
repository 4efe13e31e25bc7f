/*
 * Database states where Updated equals Old, so both have the value 1.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public enum DatabaseStatus
    {
        New,
        Old,
        Updated = Old
    }
}
