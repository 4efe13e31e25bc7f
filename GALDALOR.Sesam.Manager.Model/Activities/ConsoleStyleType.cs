/*
 * Two console style choices, Background (0) and Interactive (1).
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public enum ConsoleStyleType
    {
        Background,
        Interactive
    }
}
