/*
 * A read-only name and value pair listed in an execution context.
 */
namespace Allegro.TaskExecution
{
    public interface IContextVariable
    {
        string Name { get; }

        object Value { get; }
    }
}
