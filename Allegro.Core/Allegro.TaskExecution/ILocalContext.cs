/*
 * Named local variables with get, set and presence checks, plus a settable executing flag.
 */
namespace Allegro.TaskExecution
{
    public interface ILocalContext
    {
        bool HasLocalVariable(string varName);

        object GetLocalVar(string varName);

        void SetLocalVar(string varName, object value);

        bool IsExecuting { get; set; }
    }
}
