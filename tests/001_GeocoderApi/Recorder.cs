using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace SymeLor.GeoMarketing.Tests.GeocoderApi
{
    /// <summary>
    /// Test double for an interface of a lower part (the Backend does not run yet): records every
    /// call and answers from the given table by method name; anything else answers its default.
    /// </summary>
    internal class Recorder<T> : RealProxy where T : class
    {
        public readonly List<IMethodCallMessage> Calls = new List<IMethodCallMessage>();
        public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();

        public Recorder() : base(typeof(T)) { }

        public T Object { get { return (T)GetTransparentProxy(); } }

        public Recorder<T> Answer(string method, Func<object[], object> answer)
        {
            Answers[method] = answer;
            return this;
        }

        public IMethodCallMessage Last(string method)
        {
            return Calls.FindLast(c => c.MethodName == method);
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            Calls.Add(call);
            Type type = ((MethodInfo)call.MethodBase).ReturnType;
            Func<object[], object> answer;
            object result = Answers.TryGetValue(call.MethodName, out answer) ? answer(call.Args)
                : (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
            return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
        }
    }
}
