/*
 * Interactive is 0 and Background 1, the reverse of ConsoleStyleType's order.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public enum InputMode
    {
        Interactive,
        Background
    }
}
