using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// 信使的服务
    /// </summary>
    public class MessagingService : IMessagingService
    {      
        /// <summary>
        /// Guards every read and write of the event map lists. Handlers are always invoked after
        /// the lock is released.
        /// </summary>
        private readonly object syncRoot = new object();  

        /// <summary>
        /// Initializes a new instance of the <see cref="MessagingService"/> class.
        /// </summary>
        public MessagingService()
        {
            this.eventMap = new Dictionary<Type, IList<Subscription>>();
        }

        /// <summary>
        /// 订阅
        /// </summary>
        /// <typeparam name="TMessage">
        /// 类型
        /// </typeparam>
        /// <param name="actionToPerform">
        /// 动作.
        /// </param>
        /// <returns>订阅</returns>
        public SubscriptionToken Subscribe<TMessage>(Action<TMessage> actionToPerform)
        {
            // Without a flag, subscriptions hold the handler strongly.
            return this.Subscribe<TMessage>(actionToPerform, true);
        }

        /// <summary>
        /// 订阅(重载)
        /// </summary>
        /// <typeparam name="TMessage">
        /// 类型
        /// </typeparam>
        /// <param name="actionToPerform">
        /// 动作.
        /// </param>
        /// <returns>订阅</returns>
        public SubscriptionToken Subscribe<TMessage>(Action actionToPerform)
        {
            // The handler takes no argument. It runs when TMessage is published, but the message
            // is not passed to it.
            return this.Subscribe<TMessage>(actionToPerform, true);
        }

        /// <summary>
        /// 订阅(重载)
        /// </summary>
        /// <typeparam name="TMessage">
        /// 类型
        /// </typeparam>
        /// <param name="actionToPerform">
        /// 动作.
        /// </param>
        /// <param name="keepReferenceAlive">
        /// 保留引用?
        /// </param>
        /// <returns>订阅</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reviewed. Suppression is OK here.")]
        public SubscriptionToken Subscribe<TMessage>(Action actionToPerform, bool keepReferenceAlive)
        {
           // With keepReferenceAlive false, only the handler's target is held weakly. Static
           // handlers, which have a null Target, are always held strongly.
           return SubscribeInternal(typeof(TMessage), actionToPerform, keepReferenceAlive);
        }

        /// <summary>
        /// 订阅(重载)
        /// </summary>
        /// <typeparam name="TMessage"> 类型</typeparam>
        /// <param name="actionToPerform"> 动作.</param>
        /// <param name="keepReferenceAlive"> 保留引用?</param>
        /// <returns> 订阅</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reviewed. Suppression is OK here.")]
        public SubscriptionToken Subscribe<TMessage>(Action<TMessage> actionToPerform, bool keepReferenceAlive)
        {
           return SubscribeInternal(typeof(TMessage), actionToPerform, keepReferenceAlive);
        }

        /// <summary>
        /// 得到 订阅
        /// </summary>
        /// <typeparam name="TMessage"> 类型 </typeparam>
        /// <returns> 订阅令牌 </returns>
        public IEnumerable<SubscriptionToken> GetSubscriptions<TMessage>()
        {
            IList<Subscription> subscriptions;
            // The sequence is empty when the type was never subscribed or its list is empty.
            // Tokens of collected weak handlers stay listed until a publish prunes them.
            if (this.EventMap.TryGetValue(typeof(TMessage), out subscriptions) && subscriptions.Count > 0)
            {
                return GetNonEmptySubscriptions(subscriptions);
            }

            return GetEmptySubscriptions();
        }

        /// <summary>
        /// 发布
        /// </summary>
        /// <typeparam name="TMessage"> 类型 </typeparam>
        /// <param name="message"> 消息 </param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Suppression is OK here.")]
        public void Publish<TMessage>(TMessage message) where TMessage : class
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

           // Routing uses the message's runtime type, not TMessage. Only subscribers of that exact
           // type run; subscribers of a base class or interface do not.
           this.PublishInternal(message.GetType(), message);
        }

        /// <summary>
        /// 发布(重载)
        /// </summary>
        /// <typeparam name="TMessage"> 类型 </typeparam>
        public void Publish<TMessage>()
        {
            // Handlers of type Action<TMessage> receive null as the message.
            this.PublishInternal(typeof(TMessage), null);
        }

        /// <summary>
        /// （重写方法） 设置是否取消某类型消息的订阅
        /// </summary>
        /// <param name="subscriptionToken"> 订阅令牌 </param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed. Suppression is OK here.")]
        public void Unsubscribe(SubscriptionToken subscriptionToken)
        {
            // An unknown token is ignored. Only the first subscription carrying the token is
            // removed.
            IList<Subscription> subscriptions;
            lock (this.syncRoot)
            {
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
                    if (subscription.Token != subscriptionToken)
                    {
                        continue;
                    }

                    subscriptions.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// 开始发布一个条件（指定消息类型）下的消息
        /// </summary>
        /// <param name="messageType">
        /// The message type.
        /// </param>
        /// <param name="message">
        /// 消息（可选）
        /// </param>
        private void PublishInternal(Type messageType, object message)
        {
            // Handlers are copied out under the lock and run outside it. A handler may then
            // subscribe, unsubscribe or publish without deadlocking or changing the list being
            // walked.
            List<Delegate> handlers = new List<Delegate>();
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
                            Delegate handler = subscriptionItem.Handler;
                            if (handler != null)
                            {
                                handlers.Add(handler);
                            }
                            else
                            {
                                // A handler whose weak target was collected is dropped. The
                                // decrement keeps i on the entry that shifts into this slot.
                                subscriptions.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
            }

            foreach (Delegate handler in handlers)
            {
                // DynamicInvoke wraps a handler's exception in TargetInvocationException. Any
                // handler exception stops the remaining handlers from running.
                if (handler is Action)
                {
                    ((Action)handler)();
                }
                else
                {
                    handler.DynamicInvoke(new object[] { message });
                }
            }
        }

        /// <summary>
        /// 订阅 内部方法
        /// <param name="messageType"> 消息类型 </param>
        /// <param name="action">
        /// The action.
        /// </param>
        /// <param name="keepReferenceAlive">
        /// 保留引用?
        /// </param>
        /// </summary>
        private SubscriptionToken SubscribeInternal(Type messageType, Delegate action, bool keepReferenceAlive)
        {
            // Built outside the lock. Each call gets a new token, so subscribing the same delegate
            // twice makes it run twice per publish.
            Subscription subscription = Subscription.Create(messageType, action, keepReferenceAlive);

            lock (this.syncRoot)
            {
                // A type's list is created on its first subscription. Lists stay in the map even
                // after they become empty.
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
        /// 继续查询非空的订阅
        /// </summary>
        /// <param name="subscriptions">
        /// The subscriptions.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{SubscriptionToken}"/>.
        /// </returns>
        private static IEnumerable<SubscriptionToken> GetNonEmptySubscriptions(IEnumerable<Subscription> subscriptions)
        {
            foreach (Subscription subscription in subscriptions)
            {
                yield return subscription.Token;
            }
        }

        /// <summary>
        /// The get empty subscriptions.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerable{SubscriptionToken}"/>.
        /// </returns>
        private static IEnumerable<SubscriptionToken> GetEmptySubscriptions()
        {
            yield break;
        }

        /// <summary>
        /// 订阅
        /// </summary>
        internal class Subscription
        {
            /// <summary>
            /// 处理方法（强引用或弱引用）
            /// </summary>
            private readonly object target;

            /// <summary>
            /// 订阅令牌
            /// </summary>
            private readonly SubscriptionToken token;

            /// <summary>
            /// 保持引用？
            /// </summary>
            private readonly bool keepReferenceAlive;

            /// <summary>
            /// 处理方法的元数据
            /// </summary>
            private readonly MethodInfo method;

            /// <summary>
            /// 处理方法的委托类型
            /// </summary>
            private readonly Type delegateType;

            /// <summary>
            /// Initializes a new instance of the <see cref="Subscription"/> class.
            /// </summary>
            /// <param name="action">
            /// The action.
            /// </param>
            /// <param name="token">
            /// The token.
            /// </param>
            /// <param name="keepReferenceAlive">
            /// The keep reference alive.
            /// </param>
            private Subscription(Delegate action, SubscriptionToken token, bool keepReferenceAlive)
            {
                this.keepReferenceAlive = keepReferenceAlive;
                // A weak reference is kept only for instance handlers when keepReferenceAlive is
                // false. If nothing else references the target, such as a capturing lambda's
                // closure object, it can be collected and the handler then stops firing.
                this.target = (!keepReferenceAlive && action.Target != null) ? (new WeakReference(action.Target)) : (object)action;
                this.method = action.Method;
                this.delegateType = action.GetType();
                this.token = token;
            }

            /// <summary>
            /// Creates a new instance of a <see cref="Subscription"/> object.
            /// </summary>
            /// <param name="messageType">
            /// The message type.
            /// </param>
            /// <param name="actionToPerform">
            /// The action to perform.
            /// </param>
            /// <param name="keepReferenceAlive">
            /// The keep reference alive.
            /// </param>
            /// <returns>
            /// The <see cref="Subscription"/>.
            /// </returns>
            public static Subscription Create(Type messageType, Delegate actionToPerform, bool keepReferenceAlive)
            {
                var subscriptionToken = new SubscriptionToken(Guid.NewGuid(), messageType);
                return new Subscription(actionToPerform, subscriptionToken, keepReferenceAlive);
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

                    // The weak case rebuilds a delegate bound to the live target on every read. It
                    // returns null once the target has been collected.
                    object liveTarget = ((WeakReference)this.target).Target;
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
        }

        /// <summary>
        /// 事件映射表
        /// </summary>
        private Dictionary<Type, IList<Subscription>> eventMap;

        /// <summary>
        /// 获取 事件映射表 并且初始化
        /// </summary>
        internal Dictionary<Type, IList<Subscription>> EventMap
        {
            get
            {
                // Lazy creation happens outside syncRoot; the constructor already sets the field.
                if (this.eventMap == null)
                {
                    this.eventMap = new Dictionary<Type, IList<Subscription>>();
                }

                return this.eventMap;
            }
        }
    }
}
