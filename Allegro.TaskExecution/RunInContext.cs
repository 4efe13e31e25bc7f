namespace Allegro.TaskExecution
{
    /// <summary>
    /// A method that runs a void routine in a given context.
    /// </summary>
    /// <param name="context">An Execution Context</param>
    public delegate void RunInContext(IExecutionContext context);

    /// <summary>
    /// A method that perform a (generic) task synchronously.
    /// </summary>
    /// <param name="context">An execution context.</param>
    /// <returns>The result object.</returns>
    public delegate object ExecuteInContext(IExecutionContext context);

    /// <summary>
    /// A method that perform a (generic) task synchronously.
    /// </summary>
    /// <typeparam name="T">The type of the result produced by this <see cref="ExecuteInContext"/>.</typeparam>
    /// <typeparam name="C">A type of (derived) IExecutionContext type to enforce type-safety.</typeparam>
    /// <param name="context">An execution context.</param>
    /// <returns>The returned value is of type T</returns>
    public delegate T ExecuteInContext<T, C>(C context) where C : IExecutionContext;

    /// <summary>
    /// A method that perform a (generic) task synchronously.
    /// </summary>
    /// <typeparam name="T">The type of the result produced by this <see cref="ExecuteInContext"/>.</typeparam>
    /// <typeparam name="C">A type of (derived) IExecutionContext type to enforce type-safety.</typeparam>
    /// <param name="context">An execution context.</param>
    /// <returns>The returned value is of type T</returns>
    public delegate T ExecuteInTaskContext<T, C>(ITask task, C context)
        where C : IExecutionContext;

    /// <summary>
    /// A method that producess a value given an execution context.
    /// </summary>
    /// <param name="c">An execution context.</param>
    /// <returns>The result object.</returns>
    public delegate object ContextEvaluation(IExecutionContext c);
}
