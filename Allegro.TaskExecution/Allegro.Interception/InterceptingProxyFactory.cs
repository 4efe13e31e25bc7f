using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Allegro.Interception
{
    public static class InterceptingProxyFactory<I>
    {
        private static Type _proxyType;

        public static I CreateProxy(I realObject)
        {
            I newObject = default(I);

            // With no proxy type stored, the result is default(I), which is null for an interface,
            // so callers must cope with a null proxy.
            if (_proxyType != null)
            {
                ConstructorInfo ctorInfo = _proxyType.GetConstructor(new Type[] {typeof (I)});
                if (ctorInfo != null)
                {
                    newObject = (I)ctorInfo.Invoke(new object[] {realObject});
                }
                else
                {
                    throw new ApplicationException(string.Format("Unable to instantiate proxy for interface type {0}",
                                                                 typeof (I).Name));
                }
            }

            return newObject;
        }
    }
}
