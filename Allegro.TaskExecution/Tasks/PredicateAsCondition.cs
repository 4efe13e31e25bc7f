/*
 * Adapts a Predicate over the execution context to IExecutionCondition; IsTrue returns the
 * predicate's result, or false when no predicate was supplied.
 */
using System;

namespace Allegro.TaskExecution.Tasks {
    public class PredicateAsCondition : IExecutionCondition {
        public Predicate<IExecutionContext> Predicate { get; private set; }

        public PredicateAsCondition(Predicate<IExecutionContext> predicate) {
            this.Predicate = predicate;
        }

        public bool IsTrue(IExecutionContext context) {
            bool result = false;
            if (Predicate != null) {
                result = Predicate(context);
            }
            return result;
        }
    }
}
