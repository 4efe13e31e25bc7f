/*
 * Short breakpoint identifiers named Begin and End.
 */
namespace Allegro.TaskExecution
{
    public static class TaskBreakpoints
    {
        public const string Begin = "B";
        public const string End = "E";
    }
}
