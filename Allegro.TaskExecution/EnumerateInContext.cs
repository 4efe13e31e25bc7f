using System.Collections.Generic;
using System.Collections;

namespace Allegro.TaskExecution
{
    /// <summary>
    /// A method that will enumerate collection of values in a context.
    /// </summary>
    /// <param name="context">An execution context.</param>
    /// <returns>A collection of values.</returns>
    public delegate IEnumerable EnumerateInContext(IExecutionContext context);
}
