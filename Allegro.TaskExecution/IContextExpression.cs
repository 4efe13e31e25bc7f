namespace Allegro.TaskExecution
{
    /// <summary>
    /// Represents a value of a loop variable that exists within a certain context.
    /// </summary>
    public interface IContextExpression
    {
        /// <summary>
        /// Evaluates the expression in a given context.
        /// </summary>
        /// <param name="context">A context.</param>
        /// <returns>The value of an expression in that context.</returns>
        object Evaluate(IExecutionContext context);
    }
}
