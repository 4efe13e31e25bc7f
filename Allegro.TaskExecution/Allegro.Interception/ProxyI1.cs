/*
 * ProxyI1 and ProxyI2 forward Name to the wrapped object. ProxyI1 also wraps its inner I2 in a
 * proxy from InterceptingProxyFactory, so callers reading InnerInterface get that proxy rather
 * than the real inner object.
 */
namespace Allegro.Interception
{
    public class ProxyI1 : InterceptingProxy, I1
    {
        private I1 _o;
        private I2 _i2;

        public ProxyI1(I1 realObject)
            : base(realObject)
        {
            _o = realObject;
            // Without an inner interface _i2 stays null, and it can also be null when the factory
            // returns default.
            if (realObject.InnerInterface != null)
            {
                _i2 = InterceptingProxyFactory<I2>.CreateProxy(realObject.InnerInterface);
            }
        }

        public string Name
        {
            get { return _o.Name; }
            set { _o.Name = value; }
        }

        public I2 InnerInterface
        {
            get { return _i2; }
            set
            {
                // A value that is already a proxy is kept as is and not written to the wrapped
                // object, so no proxy is built around another proxy.
                if (value is InterceptingProxy)
                {
                    _i2 = value;
                    return;
                }

                // A plain value is stored on the wrapped object first, then wrapped for later
                // reads.
                _o.InnerInterface = value;
                _i2 = InterceptingProxyFactory<I2>.CreateProxy(value);
            }
        }
    }

    public class ProxyI2 : InterceptingProxy, I2
    {
        private I2 _o;

        public ProxyI2(I2 realObject)
            : base(realObject)
        {
            _o = realObject;
        }

        public string Name
        {
            get { return _o.Name; }
            set { _o.Name = value; }
        }
    }
}
