/*
 * Base class for proxies that hold a wrapped object and compare equal to it, or to any proxy
 * around an equal object; subclasses reach the wrapped instance through RealObject.
 */
using System;
using System.Reflection;

namespace Allegro.Interception
{
    public abstract class InterceptingProxy
    {
        private object _realObject;
        private Type _type;

        static InterceptingProxy()
        {
        }

        protected object RealObject
        {
            get { return _realObject; }
        }

        protected InterceptingProxy(object realObject)
        {
            _realObject = realObject;
            // realObject must not be null, because GetType is called on it here.
            _type = realObject.GetType();
        }

        public override bool Equals(object obj)
        {
            if (_realObject == null) return false;

            // Equality first checks identity, then compares the wrapped object with obj directly,
            // so a proxy equals its own unwrapped object.
            if (ReferenceEquals(this, obj) || _realObject.Equals(obj)) return true;

            InterceptingProxy proxy = obj as InterceptingProxy;

            // Otherwise two proxies are equal when their wrapped objects are equal.
            return proxy != null && _realObject != null && proxy._realObject != null && _realObject.Equals(proxy._realObject);
        }

        protected bool PreInvoke(MethodBase currentMethod, object[] args)
        {
            bool rv = true;
            return rv;
        }
    }
}
