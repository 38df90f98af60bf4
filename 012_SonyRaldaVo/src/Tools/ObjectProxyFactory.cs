/*
 * Wraps any object in a transparent proxy that sends its calls to a handler. Create builds an
 * ObjectProxyImpl holding the target and handler and returns its transparent proxy. Every call
 * made through that proxy arrives at Invoke. Calls to members declared by IObjectProxy run on
 * ObjectProxyImpl itself; every other call goes to the handler with the target, method and
 * arguments.
 */
using System;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;
using System.Reflection;

namespace Sony.RaldaVo.Tools
{
    public class ObjectProxyFactory
    {
        public static object Create(object target, ProxyInvocationHandler handler)
        {
            ObjectProxyImpl impl = new ObjectProxyImpl(target, handler);
            return impl.GetTransparentProxy();
        }
    }

    public class ObjectProxyImpl : RealProxy, System.Runtime.Remoting.IRemotingTypeInfo, IObjectProxy
    {
        private object m_target;
        private ProxyInvocationHandler m_handler;

        /// <summary>
        /// The proxy starts out typed as IObjectProxy; casts to any other type get through because
        /// CanCastTo always returns true.
        /// </summary>
        public ObjectProxyImpl(object target, ProxyInvocationHandler handler)
            : base(typeof(IObjectProxy))
        {
            m_target = target;
            m_handler = handler;
        }

        public object Target
        {
            get { return m_target; }
        }

        public ProxyInvocationHandler ProxyInvocationHandler
        {
            get { return m_handler; }
        }

        public override IMessage Invoke(IMessage msg)
        {
            object res = null;

            // Wrapping the message exposes MethodBase and Args as plain properties to read here.
            IMethodCallMessage mc = new MethodCallMessageWrapper((IMethodCallMessage)msg);
            MethodBase mb = mc.MethodBase;

            if (mb.DeclaringType == typeof(IObjectProxy))
            {
                res = mb.Invoke(this, mc.Args);
            }
            else
            {
                res = m_handler.Invoke(m_target, mb, mc.Args);
            }

            // The possibly altered argument array is sent back with the result, so ref and out
            // values set by the handler reach the caller.
            ReturnMessage rm = new ReturnMessage(res, mc.Args, mc.ArgCount,
                                                    mc.LogicalCallContext, mc);
            return rm;
        }


        #region IRemotingTypeInfo Members

        public string TypeName
        {
            // No type name of its own (Mono reads it when making the proxy; null means the proxied type).
            get { return null; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Accepting every type means a cast on the proxy never fails; a call made through such a
        /// cast still goes to the handler.
        /// </summary>
        public bool CanCastTo(Type fromType, object o)
        {
            return true;
        }

        #endregion
    }
}
