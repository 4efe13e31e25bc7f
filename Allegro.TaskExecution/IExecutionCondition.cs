namespace Allegro.TaskExecution
{
    /// <summary>
    /// A method that evaluates a condition to a Boolean value.
    /// </summary>
    public interface IExecutionCondition
    {
        /// <summary>
        /// Returns the test result for the condition.
        /// </summary>
        /// <param name="context">An execution context in which the condition should be evaluated.</param>
        /// <returns>true if and only if condition is true in a given context; false otherwise.</returns>
        bool IsTrue(IExecutionContext context);
    }
}
