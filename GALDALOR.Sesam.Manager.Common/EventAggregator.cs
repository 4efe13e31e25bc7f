/*
 * Routes messages to subscribed callbacks by message type. Subscribe wraps each callback in a
 * Subscription, which holds it either strongly or through a weak reference to its target, appends
 * it to that type's list in a shared map, and returns a token. Publish looks up the list for the
 * message's runtime type, copies the live handlers under a lock while dropping dead weak ones, and
 * then invokes the copies outside the lock. Unsubscribe removes the entry whose token matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// 事件聚合器
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// Maps each message type to its subscriptions in the order they were made; a list is
        /// created on the first subscription and is not removed when it becomes empty.
        /// </summary>
        private Dictionary<Type, IList<Subscription>> eventMap;

        /// <summary>
        /// Taken by SubscribeInternal, Unsubscribe and GetLiveHandlers around every access to the
        /// lists.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// 初始化
        /// </summary>
        public EventAggregator()
        {
            eventMap = new Dictionary<Type, IList<Subscription>>();
        }       

        /// <summary>
        /// Gets the event map.
        /// </summary>
        internal Dictionary<Type, IList<Subscription>> EventMap
        {
            // The constructor already sets the field, so this normally just returns it; an empty
            // map is recreated only if the field is null.
            get { return eventMap ?? (eventMap = new Dictionary<Type, IList<Subscription>>()); }
        }

        /// <summary>
        /// 是继续查询
        /// </summary>
        /// <typeparam name="TMessage">类型</typeparam>
        /// <returns>订阅</returns>
        public IEnumerable<SubscriptionToken> GetSubscriptions<TMessage>()
        {
            IList<Subscription> subscriptions;
            // A type that once had subscribers but now has none gives a Count of 0 and falls
            // through to the empty sequence.
            if (EventMap.TryGetValue(typeof(TMessage), out subscriptions)
                && subscriptions.Count > 0)
            {
                // Select is deferred, so the tokens are read from the live list when the caller
                // enumerates it, not when this method returns.
                return GetNonEmptySubscriptions(subscriptions);
            }

            return GetEmptySubscriptions();
        }

        /// <summary>
        /// 发布
        /// </summary>
        /// <typeparam name="TMessage"> 类型</typeparam>
        /// <param name="message"> 消息.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Suppression is OK here.")]
        public void Publish<TMessage>(TMessage message) where TMessage : class
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Dispatch uses the runtime type, not TMessage: Publish<object>(new
            // ApplicationExitedMessage()) reaches subscribers of ApplicationExitedMessage and none
            // of object, and subscribers of a base type never receive derived messages.
            this.PublishInternal(message.GetType(), message);
        }

        /// <summary>
        /// 发布
        /// </summary>
        /// <typeparam name="TMessage">类型</typeparam>
        public void Publish<TMessage>()
        {
           // No message object exists here, so Action<TMessage> subscribers are invoked with null,
           // while parameterless Action subscribers run as usual.
           this.PublishInternal(typeof(TMessage), null);
        }

        /// <summary>
        /// 订阅
        /// </summary>
        /// <typeparam name="TMessage">类型</typeparam>
        /// <param name="actionToPerform"> 动作.</param>
        /// <returns></returns>订阅
        public SubscriptionToken Subscribe<TMessage>(Action<TMessage> actionToPerform)
        {
            // Subscriptions made through the short overloads keep the callback strongly
            // referenced.
            return this.Subscribe(actionToPerform, true);
        }

        /// <summary>
        /// （重写方法）订阅
        /// </summary>
        /// <typeparam name="TMessage"> 类型 </typeparam>
        /// <param name="actionToPerform">  动作.</param>
        /// <returns> 订阅 </returns>
        public SubscriptionToken Subscribe<TMessage>(Action actionToPerform)
        {
            return this.Subscribe<TMessage>(actionToPerform, true);
        }

        /// <summary>
        /// （重写方法）订阅
        /// </summary>
        /// <typeparam name="TMessage"> 类型 </typeparam>
        /// <param name="actionToPerform"> 动作.</param>
        /// <param name="keepReferenceAlive">
        /// 弱引用是删除？
        /// </param>
        /// <returns> 订阅 </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reviewed. Suppression is OK here.")]
        public SubscriptionToken Subscribe<TMessage>(Action actionToPerform, bool keepReferenceAlive)
        {
           return SubscribeInternal(typeof(TMessage), actionToPerform, keepReferenceAlive);
        }

        /// <summary>
        /// （重写方法）订阅
        /// </summary>
        /// <typeparam name="TMessage">类型</typeparam>
        /// <param name="actionToPerform"> 动作.</param>
        /// <param name="keepReferenceAlive">
        /// 弱引用是删除？
        /// </param>
        /// <returns> 订阅 </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reviewed. Suppression is OK here.")]
        public SubscriptionToken Subscribe<TMessage>(Action<TMessage> actionToPerform, bool keepReferenceAlive)
        {
           return SubscribeInternal(typeof(TMessage), actionToPerform, keepReferenceAlive);
        }

        /// <summary>
        /// 设置是否取消某类型消息的订阅
        /// </summary>
        /// <param name="subscriptionToken">订阅令牌</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Suppression is OK here.")]
        public void Unsubscribe(SubscriptionToken subscriptionToken)
        {
            IList<Subscription> subscriptions;
            lock (this.syncRoot)
            {
                // A token whose type was never subscribed returns quietly; a default token has a
                // null MessageType, which the dictionary lookup rejects with
                // ArgumentNullException.
                if (!this.EventMap.TryGetValue(subscriptionToken.MessageType, out subscriptions))
                {
                    return;
                }

                if (subscriptions == null)
                {
                    return;
                }

                for (var i = 0; i < subscriptions.Count; i++)
                {
                    Subscription subscription = subscriptions[i];
                    // Tokens compare by their Guid only, and each subscription gets a fresh Guid,
                    // so at most one entry can match and the loop stops after removing it.
                    if (subscription.Token != subscriptionToken)
                    {
                        continue;
                    }

                    subscriptions.RemoveAt(i);
                    break;
                }
            }
        }

        private static IEnumerable<SubscriptionToken> GetEmptySubscriptions()
        {
            yield break;
        }

        /// <summary>
        /// 继续查询非空的订阅
        /// </summary>
        /// <param name="subscriptions"> 订阅 </param>
        /// <returns> 返回 一串 订阅 </returns>
        private static IEnumerable<SubscriptionToken> GetNonEmptySubscriptions(IEnumerable<Subscription> subscriptions)
        {
            return subscriptions.Select(subscription => subscription.Token);
        }

        /// <summary>
        /// 开始发布一个条件（指定消息类型）下的消息
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <param name="message">消息（可选）</param>
        private void PublishInternal(Type messageType, object message)
        {
            // GetLiveHandlers returns a copy, so handlers that subscribe or unsubscribe while
            // running do not change who receives this message; a handler that throws stops the
            // remaining ones, and DynamicInvoke wraps its exception in TargetInvocationException.
            foreach (Delegate action in this.GetLiveHandlers(messageType))
            {
                // Parameterless Action subscriptions get no argument; every other delegate
                // receives the message as its single argument.
                if (!(action is Action))
                {
                    action.DynamicInvoke(message);
                }
                else
                {
                    action.DynamicInvoke();
                }
            }
        }

        /// <summary>
        /// 得到条件（指定消息类型）下的活跃的处理方法
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <returns>活跃的处理方法枚举</returns>
        private IEnumerable<Delegate> GetLiveHandlers(Type messageType)
        {
            var returnList = new List<Delegate>();
            lock (this.syncRoot)
            {
                IList<Subscription> subscriptions;

                if (this.EventMap.TryGetValue(messageType, out subscriptions))
                {
                    if (subscriptions != null)
                    {
                        for (var i = 0; i < subscriptions.Count; i++)
                        {
                            Subscription subscriptionItem = subscriptions[i];
                            if (subscriptionItem.Handler != null)
                            {
                                returnList.Add(subscriptionItem.Handler);
                            }
                            else
                            {
                                // Handler is null only for a weak subscription whose target has
                                // been collected, so that entry is pruned here, and i-- keeps the
                                // index on the item that shifted down. Example: in [A, dead B, C],
                                // B is removed at i=1, i drops to 0, and the loop increments it
                                // back to 1 to check C.
                                subscriptions.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// 订阅是内部
        /// </summary>
        /// <param name="messageType"> 类型</param>
        /// <param name="action"> 动作.</param>
        /// <param name="keepReferenceAlive"> 弱引用是删除？ </param>
        /// <returns></returns>
        private SubscriptionToken SubscribeInternal(Type messageType, Delegate action, bool keepReferenceAlive)
        {
            // The Subscription and its token are built before the lock is taken; subscribing the
            // same delegate twice adds two entries with different tokens, so it runs twice per
            // publish.
            var subscription = Subscription.Create(messageType, action, keepReferenceAlive);

            lock (this.syncRoot)
            {
                if (!this.EventMap.ContainsKey(messageType))
                {
                    this.EventMap.Add(messageType, new List<Subscription> { subscription });
                }
                else
                {
                    IList<Subscription> subList = this.EventMap[messageType];
                    subList.Add(subscription);
                }
            }

            return subscription.Token;
        }

        /// <summary>
        /// 订阅
        /// </summary>
        internal class Subscription
        {
            private readonly bool keepReferenceAlive;
            private readonly object target;
            private readonly SubscriptionToken token;
            private readonly MethodInfo method;
            private readonly Type delegateType;

            private Subscription(Delegate action, SubscriptionToken token, bool keepReferenceAlive)
            {
                this.keepReferenceAlive = keepReferenceAlive;
                // A weak reference is kept only when keepReferenceAlive is false and the delegate
                // has a target; static methods have none and are always held strongly. Only the
                // target is weak, and the method and delegate type are kept so the delegate can be
                // rebuilt.
                this.target = (!keepReferenceAlive && action.Target != null) ? (new WeakReference(action.Target)) : ((object)action);
                this.method = action.Method;
                this.delegateType = action.GetType();
                this.token = token;
            }

            /// <summary>
            /// Gets actionToPerform.
            /// </summary>
            public Delegate Handler
            {
                get
                {
                    Delegate strong = this.target as Delegate;
                    if (strong != null)
                    {
                        return strong;
                    }

                    object liveTarget = ((WeakReference)this.target).Target;
                    // For a weak subscription, each call builds a new delegate from the stored
                    // delegate type, the live target and the method, or returns null once the
                    // target has been collected.
                    return liveTarget == null ? null : Delegate.CreateDelegate(this.delegateType, liveTarget, this.method);
                }
            }

            /// <summary>
            /// Gets subscriptionToken.
            /// </summary>
            /// <returns>
            /// The <see cref="SubscriptionToken"/>.
            /// </returns>
            public SubscriptionToken Token
            {
                get { return this.token; }
            }

            /// <summary>
            /// 创建 订阅
            /// </summary>
            /// <param name="messageType"> 类型 </param>
            /// <param name="actionToPerform"> 动作.</param>
            /// <param name="keepReferenceAlive">
            /// 弱引用是删除？
            /// </param>
            /// <returns></returns>订阅
            public static Subscription Create(Type messageType, Delegate actionToPerform, bool keepReferenceAlive)
            {
                // A new Guid for each subscription makes every token unique, even for equal
                // delegates and types.
                var subscriptionToken = new SubscriptionToken(Guid.NewGuid(), messageType);
                return new Subscription(actionToPerform, subscriptionToken, keepReferenceAlive);
            }
        }
    }
}
