using System;
using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// 事件聚合器接口
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// 是继续查询
        /// </summary>
        /// <typeparam name="TMessage"> 类型</typeparam>
        /// <returns>订阅</returns>
        IEnumerable<SubscriptionToken> GetSubscriptions<TMessage>();
        
        /// <summary>
        /// 发布
        /// </summary>
        /// <typeparam name="TMessage"> 类型</typeparam>
        /// <param name="message"> 消息</param>
        void Publish<TMessage>(TMessage message) where TMessage : class;

        
        /// <summary>
        /// （重写方法）发布
        /// </summary>
        /// <typeparam name="TMessage"> 类型 时间</typeparam>
        void Publish<TMessage>();
        
        /// <summary>
        /// 订阅
        /// </summary>
        /// <typeparam name="TMessage">类型</typeparam>
        /// <param name="actionToPerform"> 动作.</param>
        /// <returns></returns>订阅
        SubscriptionToken Subscribe<TMessage>(Action<TMessage> actionToPerform);

        /// <summary>
        /// （重写方法）订阅
        /// </summary>
        /// <typeparam name="TMessage"> 类型 </typeparam>
        /// <param name="actionToPerform"> 动作.</param>
        /// <returns></returns>
        SubscriptionToken Subscribe<TMessage>(Action actionToPerform);

        /// <summary>
        /// （重写方法）订阅
        /// </summary>
        /// <typeparam name="TMessage">类型</typeparam>
        /// <param name="actionToPerform"> 动作.</param>
        /// <param name="keepReferenceAlive"> 弱引用是删除？ </param>
        /// <returns></returns>订阅
        SubscriptionToken Subscribe<TMessage>(Action actionToPerform, bool keepReferenceAlive);
        
        /// <summary>
        /// （重写方法）订阅
        /// </summary>
        /// <typeparam name="TMessage">类型</typeparam>
        /// <param name="actionToPerform"> 动作.</param>
        /// <param name="keepReferenceAlive"> 弱引用是删除？ </param>
        /// <returns></returns>
        SubscriptionToken Subscribe<TMessage>(Action<TMessage> actionToPerform, bool keepReferenceAlive);

        /// <summary>
        /// 设置是否取消某类型消息的订阅
        /// </summary>
        /// <param name="subscriptionToken"> 订阅令牌 </param>
        void Unsubscribe(SubscriptionToken subscriptionToken);
    }
}
