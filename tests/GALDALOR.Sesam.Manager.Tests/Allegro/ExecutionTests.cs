/*
 * Exercises the Allegro task library through its public task types: sequential and parallel runs,
 * conditionals, loops, per-item iteration, failure, abort and breakpoints. Each test builds a
 * small tree from RunDelegate leaves and executes it against a JobContext or DerivingJobContext
 * from this test assembly. It then checks either the variables the delegates wrote into that
 * context or the progress events the root callback received. Lists filled from parallel children
 * are guarded with lock.
 */
namespace GALDALOR.Sesam.Manager.Tests.Allegro
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using global::Allegro.TaskExecution;
    using Xunit;

    public class ExecutionTests
    {
        [Fact]
        public void CompositeOfTwoActionsRunsThemInOrderInTheContextHandedIn()
        {
            var context = new JobContext();
            // Task.RunInSequence returns the composite, and AddTask chains, so both delegates go
            // into it; the second appends to the string the first wrote, so "first,second" proves
            // both the order and the shared context.
            ITask job = Task.RunInSequence("job")
                .AddTask(new RunDelegate(c => c["log"] = "first"))
                .AddTask(new RunDelegate(c => c["log"] += ",second"));
            job.Execute(context);
            Assert.Equal("first,second", context["log"]);
        }

        [Fact]
        public void ChildEventsReachTheRootCallbackAndProgressIsWeightedByDuration()
        {
            var context = new JobContext();
            var events = new List<string>();
            Run job = Task.RunInSequence("job");
            ITask b = null;
            // b is declared before its delegate so the delegate can report progress for itself;
            // SetProgressAndCompute dereferences the context's ProgressAggregator, so the test
            // relies on it being assigned by the time b runs.
            b = new RunDelegate(c => context.SetProgressAndCompute(b, 0.5, "half")) { Name = "b" };
            job.AddTask(new RunDelegate(c => { }) { Name = "a" }, 1).AddTask(b, 3);
            job.NotifyProgress((t, c, type, p, m) => events.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", type, t.Name, p, m)), context);
            ((ITask)job).Execute(context);
            // With weights a=1 and b=3, the expected job progress 0.375 equals b's weight 3 times
            // its reported 0.5 over the total weight 4, and that event is reported for the root,
            // not for b.
            Assert.Equal(new[] { "Start job 0 ", "Start a 0 ", "Completed a 1 ", "Start b 0 ", "Progress job 0.375 half", "Completed b 1 ", "Completed job 1 " }, events);
        }

        [Fact]
        public void ParallelRunHonoursDependsOn()
        {
            var context = new JobContext();
            var order = new List<string>();
            // a sleeps 100 ms so that, without the dependency, b would likely be recorded first;
            // Run also lists b before a.
            ITask a = new RunDelegate(c => { Thread.Sleep(100); lock (order) order.Add("a"); });
            ITask b = new RunDelegate(c => { lock (order) order.Add("b"); });
            b.DependsOn(a);
            ITask job = new Run(b, a) { InSequence = false };
            job.Execute(context);
            Assert.Equal(new[] { "a", "b" }, order);
        }

        [Fact]
        public void ConditionalRunsElseWhenConditionIsFalse()
        {
            var context = new JobContext();
            ITask task = new Conditional
            {
                Condition = c => c.HasVariable("go"),
                Then = new RunDelegate(c => c["ran"] = "then"),
                Else = new RunDelegate(c => c["ran"] = "else")
            };
            task.Execute(context);
            Assert.Equal("else", context["ran"]);
        }

        [Fact]
        public void ConditionalWithoutThenIsRejected()
        {
            ITask task = new Conditional { Condition = c => true };
            Assert.Throws<ApplicationException>(() => task.Execute(new JobContext()));
        }

        [Fact]
        public void WhileRepeatsDoUntilConditionTurnsFalse()
        {
            var context = new JobContext();
            context["n"] = 0;
            ITask loop = new While { Condition = c => (int)c["n"] < 3, Do = new RunDelegate(c => c["n"] = (int)c["n"] + 1) };
            loop.Execute(context);
            Assert.Equal(3, context["n"]);
        }

        [Fact]
        public void ForEachBindsVarToEachItemOfTheCollectionEvaluatedInContext()
        {
            var context = new JobContext();
            context["items"] = new[] { 1, 2, 3 };
            var seen = new List<object>();
            // The cast makes In an EnumerateInContext delegate rather than a fixed collection, so
            // the items come from the context's "items" variable.
            ITask each = new ForEach { Var = "x", In = (EnumerateInContext)(c => (int[])c["items"]), Do = new RunDelegate(c => seen.Add(c["x"])) };
            each.Execute(context);
            Assert.Equal(new object[] { 1, 2, 3 }, seen);
        }

        [Fact]
        public void FailingChildStopsTheSequenceAndTheRootNeverCompletes()
        {
            var context = new JobContext();
            var events = new List<ProgressEventType>();
            ITask job = new Run(new RunDelegate(c => { throw new InvalidOperationException("boom"); }), new RunDelegate(c => c["second"] = true));
            // Only events for the root are kept, so the single expected Start shows the root
            // reported nothing more once the first child threw.
            job.NotifyProgress((t, c, type, p, m) => { if (t == job) events.Add(type); }, context);
            Assert.Throws<InvalidOperationException>(() => job.Execute(context));
            Assert.False(context.HasVariable("second"));
            Assert.Equal("Start", string.Join(",", events));
        }

        [Fact]
        public void AbortRequestedDuringAChildStopsTheSequenceWithAbortedException()
        {
            var context = new JobContext();
            // AbortTaskExecution only sets IsAborted; JobContext turns that flag into
            // AbortedTaskExecutionException in ExitIfJobIsAborted, and the test expects it before
            // the second child runs.
            ITask job = new Run(new RunDelegate(c => context.AbortTaskExecution()), new RunDelegate(c => c["second"] = true));
            Assert.Throws<AbortedTaskExecutionException>(() => job.Execute(context));
            Assert.False(context.HasVariable("second"));
        }

        [Fact]
        public void BreakpointHoldsTheTaskUntilResumed()
        {
            var context = new JobContext();
            var events = new List<ProgressEventType>();
            bool heldAtBreakpoint = false;
            ITask step = new RunDelegate(c => c["ran"] = true);
            ITask job = new Run(step);
            context.AddBreakpoint(step.Oid.ToString(), TaskBreakpoints.Begin);
            job.NotifyProgress((t, c, type, p, m) =>
            {
                if (t != step) return;
                events.Add(type);
                if (type == ProgressEventType.BreakpointHit)
                {
                    // The resume comes from a pool thread after 100 ms so that Execute, held at
                    // the breakpoint on this thread, can go on; heldAtBreakpoint records whether
                    // the step had still not written "ran" by then.
                    ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(100); heldAtBreakpoint = !context.HasVariable("ran"); context.ResumeTaskExecution(); });
                }
            }, context);
            job.Execute(context);
            Assert.True(heldAtBreakpoint);
            Assert.Equal("Start,BreakpointHit,BreakpointResume,Completed", string.Join(",", events));
        }

        [Fact]
        public void FailingChildOfAParallelRunDoesNotHoldTheRunForever()
        {
            var context = new JobContext();
            ITask job = new Run(new RunDelegate(c => { throw new InvalidOperationException("boom"); }), new RunDelegate(c => c["second"] = true)) { InSequence = false };
            // A background thread cannot keep the test process alive if Execute never returns, and
            // Join(5000) turns such a hang into a failed assertion.
            var run = new Thread(() => job.Execute(context)) { IsBackground = true };
            run.Start();
            Assert.True(run.Join(5000));
            Assert.True(context.HasVariable("second"));
        }

        [Fact]
        public void ParallelForEachWithoutDerivedContextsBindsVarToEachItem()
        {
            var context = new JobContext();
            var seen = new List<object>();
            // JobContext offers no derived contexts, and the test still expects the items in
            // collection order.
            ITask each = new ForEach { InSequence = false, Var = "x", In = new[] { 1, 2, 3 }, Do = new RunDelegate(c => { Thread.Sleep(50); lock (seen) seen.Add(c["x"]); }) };
            each.Execute(context);
            Assert.Equal(new object[] { 1, 2, 3 }, seen);
        }

        [Fact]
        public void ParallelForEachWaitsForItsItemsWhenItsOwnContextDoesNotCoordinate()
        {
            var context = new DerivingJobContext();
            var seen = new List<object>();
            ITask each = new ForEach { InSequence = false, Var = "x", In = new[] { 1, 2, 3 }, Do = new RunDelegate(c => { Thread.Sleep(200); lock (seen) seen.Add(c["x"]); }) };
            // The ItemScope registered for this ForEach derives one JobContext per item but does
            // not implement ITaskContextCoordination.
            context.DerivedTaskContexts[each] = new ItemScope();
            each.Execute(context);
            // Sorting removes the varying completion order of parallel items; the lock matches the
            // one the delegates take on seen.
            lock (seen) Assert.Equal(new object[] { 1, 2, 3 }, seen.OrderBy(x => x));
        }
    }
}
