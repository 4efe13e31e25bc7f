using System;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// 用来标记 订阅 的令牌
    /// </summary>
    public struct SubscriptionToken
    {
        /// <summary>
        /// 标记
        /// </summary>
        private readonly Type payloadType;

        /// <summary>
        /// Token Id
        /// </summary>
        private readonly Guid tokenId;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="id">
        /// 传入 token
        /// </param>
        /// <param name="messageType">
        /// 消息
        /// </param>
        internal SubscriptionToken(Guid id, Type messageType)
        {
            // Only tokenId takes part in equality and hashing. Two tokens with the same id but
            // different message types compare equal.
            this.tokenId = id;
            this.payloadType = messageType;
        }

        /// <summary>
        /// 获取 标记
        /// </summary>
        internal Type MessageType
        {
            get { return this.payloadType; }
        }

        /// <summary>
        /// （重写方法）判断是否相等
        /// </summary>
        /// <param name="left">
        /// 左
        /// </param>
        /// <param name="right">
        /// 右
        /// </param>
        /// <returns>
        /// 是否相等
        /// </returns>
        public static bool operator ==(SubscriptionToken left, SubscriptionToken right)
        {
            // Both operators defer to the typed Equals, so they always agree with it and with
            // GetHashCode.
            return left.Equals(right);
        }

        /// <summary>
        /// 判断是否不相等
        /// </summary>
        /// <param name="left">
        /// 左
        /// </param>
        /// <param name="right">
        /// 右
        /// </param>
        /// <returns>
        /// 判断是否不相等
        /// </returns>
        public static bool operator !=(SubscriptionToken left, SubscriptionToken right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// （重写方法）判断相等 
        /// </summary>
        /// <param name="obj">
        /// 被判断的对象
        /// </param>
        /// <returns>
        /// 是否相等
        /// </returns>
        public override bool Equals(object obj)
        {
            // Null, or any object that is not a boxed SubscriptionToken, compares unequal.
            if (obj == null || obj.GetType() != this.GetType())
            {
                return false;
            }

            // Unboxes and calls the typed overload, so both Equals paths compare the same field.
            return Equals((SubscriptionToken)obj);
        }

        /// <summary>
        /// （重载方法）判断相等
        /// </summary>
        /// <param name="token">
        /// 被判断的对象
        /// </param>
        /// <returns>
        /// 是否相等
        /// </returns>
        public bool Equals(SubscriptionToken token)
        {
            return token.tokenId == this.tokenId;
        }

        /// <summary>
        /// （重写方法）取得hashCode方法
        /// </summary>
        /// <returns>hashCode</returns>
        public override int GetHashCode()
        {
            // The hash comes from tokenId alone, matching Equals, so tokens behave consistently as
            // dictionary or set keys.
            return this.tokenId.GetHashCode();
        }
    }
}
