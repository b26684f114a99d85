using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using VallaNix.NLog;

namespace VallaNix.Utilities
{
    /// <summary>
    /// Base of the call tracers: an exception in a call of the target is traced, logged and
    /// handed to the error notifier when one is given.
    /// </summary>
    public abstract class WrapTracer : ICallEventHandler
    {
        private readonly IErrorNotify _errorNotify;

        public WrapTracer(object target, IErrorNotify ien = null)
        {
            Target = target;
            _errorNotify = ien;
        }

        public object Target { get; set; }

        public abstract object BeforeCall(IMethodCallMessage msg);

        public abstract void AfterCall(IMethodCallMessage msg, object stackObj);

        /// <summary>
        /// stackObj is the method signature.
        /// </summary>
        public virtual void ExceptionInCall(IMethodCallMessage msg, Exception ex, object stackObj)
        {
            WriteTrace(msg, CallEventType.ExceptionInCall, (string)stackObj);
            string message = stackObj + " " + ex;
            Utils.Log(Level.ERROR, message);
            _errorNotify?.WriteLog(Level.ERROR, message);
        }

        /// <summary>
        /// Type, method and argument values, e.g. "Backend.GetRouteAsync(12)".
        /// </summary>
        protected string GetMethodSignature(IMethodCallMessage msg)
        {
            var args = (msg.Args ?? new object[0]).Select(a => a?.ToString() ?? "null");
            return msg.TypeName + "." + msg.MethodName + "(" + string.Join(", ", args) + ")";
        }

        protected void WriteTrace(IMethodCallMessage msg, CallEventType eventType, string signature)
        {
            Utils.Log(Level.TRACE, "{0} {1}", eventType, signature);
        }
    }
}
