using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    ///     Defines a mechanism for subscribing a messages across the application
    ///     Similar to the IMessagingService interface.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        ///     Gets all subscriptions of messages published of type <typeparamref name="TMessage" />
        /// </summary>
        /// <typeparam name="TMessage">Message type to get subscriptions for</typeparam>
        /// <returns>The enumeration of matched <see cref="SubscriptionToken" />s</returns>
        IEnumerable<SubscriptionToken> GetSubscriptions<TMessage>();

        /// <summary>
        ///     Publishes a message.
        /// </summary>
        /// <typeparam name="TMessage">Type used for subscribing to message</typeparam>
        void Publish<TMessage>(TMessage message) where TMessage : class;

        /// <summary>
        ///     Subscribes an action to be performed on arrival of a new message of type <typeparamref name="TMessage" />
        /// </summary>
        /// <typeparam name="TMessage">Type used for subscribing to a message</typeparam>
        /// <param name="actionToPerform">Action to be performed</param>
        /// <returns><see cref="SubscriptionToken" /> identifying the subscription</returns>
        SubscriptionToken Subscribe<TMessage>(System.Action<TMessage> actionToPerform);

        /// <summary>
        ///     Unsubscribes the action identified by the supplied token.
        /// </summary>
        /// <param name="subscriptionToken"></param>
        void Unsubscribe(SubscriptionToken subscriptionToken);
    }
}
