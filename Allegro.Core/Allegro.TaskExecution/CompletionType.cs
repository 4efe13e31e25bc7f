/*
 * Completion modes selected through ITaskCompletion.Type.
 */
namespace Allegro.TaskExecution
{
    public enum CompletionType { None, One, All, Failure }
}
