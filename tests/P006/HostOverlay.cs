using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Tests.P006
{
    /// <summary>
    /// Test double over one of the editor stand-in's host objects: calls go to the stand-in except
    /// the few members a test answers itself (by method name), for what the stand-in does not offer
    /// yet (see /tmp/host-needs.txt, items 8-11).
    /// </summary>
    public class HostOverlay : RealProxy, IRemotingTypeInfo
    {
        readonly object myTarget;
        readonly Dictionary<string, Func<object[], object>> myOverrides;

        HostOverlay(Type itf, object target, Dictionary<string, Func<object[], object>> overrides) : base(itf)
        {
            myTarget = target;
            myOverrides = overrides;
        }

        public static T Wrap<T>(T target, Dictionary<string, Func<object[], object>> overrides)
        {
            return (T)new HostOverlay(typeof(T), target, overrides).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            try {
                Func<object[], object> answer;
                object ret = myOverrides.TryGetValue(call.MethodName, out answer) ? answer(args) : call.MethodBase.Invoke(myTarget, args);
                return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
            } catch (TargetInvocationException e) {
                return new ReturnMessage(e.InnerException, call);
            } catch (Exception e) {
                return new ReturnMessage(e, call);
            }
        }

        public string TypeName { get { return myTarget.GetType().FullName; } set { } }

        public bool CanCastTo(Type fromType, object o) { return fromType.IsInstanceOfType(myTarget); }
    }
}
