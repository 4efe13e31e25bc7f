using System;
using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    ///     Defines a mechanism for subscribing a messages across the application,
    ///     similar to the prism event aggregator
    /// </summary>
    public interface IMessagingService
    {
        /// <summary>
        ///     Subscribes an action to be performed on arrival of a new message of type <typeparamref name="TMessage" />
        /// </summary>
        /// <typeparam name="TMessage">Type used for subscribing to a message</typeparam>
        /// <param name="actionToPerform">Action to be performed</param>
        /// <returns><see cref="SubscriptionToken" /> identifying the subscription</returns>
        SubscriptionToken Subscribe<TMessage>(Action<TMessage> actionToPerform);

        /// <summary>
        ///     Subscribes an action to be performed on arrival of a new message of type <typeparamref name="TMessage" />
        /// </summary>
        /// <typeparam name="TMessage">Type used for subscribing to a message</typeparam>
        /// <param name="actionToPerform">Action to be performed</param>
        /// <returns><see cref="SubscriptionToken" /> identifying the subscription</returns>
        SubscriptionToken Subscribe<TMessage>(Action actionToPerform);

        /// <summary>
        ///     Subscribes an action to be performed on arrival of a new message of type <typeparamref name="TMessage" />
        ///     <remarks>
        ///         In some cases it is necessary to subscribe an action to be performed on arrival of a new message of type <typeparamref name="TMessage" />
        ///         but also ensuring that the reference to the action is maintained. To accomplish that you can use the <paramref name="keepReferenceAlive"/>
        ///     </remarks>
        /// </summary>
        /// <typeparam name="TMessage">Type used for subscribing to a message</typeparam>
        /// <param name="actionToPerform">Action to be performed</param>
        /// <param name="keepReferenceAlive">True to maintain reference to the <paramref name="actionToPerform"/></param>
        /// <returns><see cref="SubscriptionToken" /> identifying the subscription</returns>
        SubscriptionToken Subscribe<TMessage>(Action actionToPerform, bool keepReferenceAlive);

        /// <summary>
        ///     Subscribes an action to be performed on arrival of a new message of type <typeparamref name="TMessage" />
        ///     <remarks>
        ///         In some cases it is necessary to subscribe an action to be performed on arrival of a new message of type <typeparamref name="TMessage" />
        ///         but also ensuring that the reference to the action is maintained. To accomplish that you can use the <paramref name="keepReferenceAlive"/>
        ///     </remarks>
        /// </summary>
        /// <typeparam name="TMessage">Type used for subscribing to a message</typeparam>
        /// <param name="actionToPerform">Action to be performed</param>
        /// <param name="keepReferenceAlive">True to maintain reference to the <paramref name="actionToPerform"/></param>
        /// <returns><see cref="SubscriptionToken" /> identifying the subscription</returns>
        SubscriptionToken Subscribe<TMessage>(Action<TMessage> actionToPerform, bool keepReferenceAlive);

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
        ///     Publishes a message.
        /// </summary>
        /// <typeparam name="TMessage">Type used for subscribing to message</typeparam>
        void Publish<TMessage>();

        /// <summary>
        ///     Unsubscribes the action identified by the supplied token.
        /// </summary>
        /// <param name="subscriptionToken"></param>
        void Unsubscribe(SubscriptionToken subscriptionToken);
    }
}
