/*
 * Tests EventAggregator subscriptions and how ApplicationServiceBase publishes exiting and exited
 * messages around an exit, with a subclass whose ExitCore only records exit codes.
 */
using System.Collections.Generic;
using System.Linq;
using GALDALOR.Sesam.Manager.Common;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Common
{
    public class EventAggregatorTests
    {
        private class TestApplicationService : ApplicationServiceBase
        {
            public readonly List<int> ExitCodes = new List<int>();

            public TestApplicationService(IEventAggregator eventAggregator) : base(eventAggregator)
            {
            }

            /// <summary>
            /// Records the code so the test can see whether, and with which code, an exit went
            /// through.
            /// </summary>
            protected override void ExitCore(int exitCode)
            {
                ExitCodes.Add(exitCode);
            }
        }

        [Fact]
        public void ExitingSubscriberVetoesExitUntilItUnsubscribes()
        {
            var aggregator = new EventAggregator();
            var service = new TestApplicationService(aggregator);
            var exited = new List<int>();
            // Setting Cancel on the exiting message is the veto; the returned token is what
            // Unsubscribe takes.
            var veto = aggregator.Subscribe<ApplicationExitingMessage>(m => m.Cancel = true);
            aggregator.Subscribe<ApplicationExitedMessage>(m => exited.Add(m.ExitCode));

            Assert.False(service.RequestExit(1));
            Assert.Empty(service.ExitCodes);

            aggregator.Unsubscribe(veto);
            Assert.True(service.RequestExit(3));
            // After the exit with 3 this call is expected to do nothing, as both lists hold only
            // 3.
            service.Exit(4);

            Assert.Equal(new[] { 3 }, service.ExitCodes);
            Assert.Equal(new[] { 3 }, exited);
        }

        [Fact]
        public void PublishWithoutMessageReachesParameterlessSubscribersOfThatTypeOnly()
        {
            var aggregator = new EventAggregator();
            var calls = 0;
            var token = aggregator.Subscribe<ApplicationExitingMessage>(() => calls++);
            aggregator.Subscribe<ApplicationExitedMessage>(() => calls += 100);

            aggregator.Publish<ApplicationExitingMessage>();

            // 1 and not 101 shows the subscriber of the other message type was not called.
            Assert.Equal(1, calls);
            Assert.Equal(new[] { token }, aggregator.GetSubscriptions<ApplicationExitingMessage>().ToArray());
        }
    }
}
