/*
 * Times each intercepted call on the wrapped target. BeforeCall traces the start and returns the
 * signature with the current tick count, which comes back as stackObj to AfterCall or
 * ExceptionInCall; each traces the outcome, then logs elapsed time at DEBUG as seconds plus
 * remaining milliseconds.
 */
using VallaNix.NLog;
using System;
using System.Runtime.Remoting.Messaging;

namespace VallaNix.Utilities
{
    class WrapTimeTracer:WrapTracer
    {
        public WrapTimeTracer(object target, IErrorNotify ien = null) : base(target, ien)
        {
        }

        public override object BeforeCall(IMethodCallMessage msg)
        {
            string signature = GetMethodSignature(msg);

            WriteTrace(msg, CallEventType.StartingToCall, signature);
            // This tuple is the only state carried between calls; both after-call handlers cast
            // stackObj back to exactly this type.
            return new Tuple<string, long>(signature, DateTime.Now.Ticks);
        }

        public override void AfterCall(IMethodCallMessage msg, object stackObj)
        {
            Tuple<string, long> pars = (Tuple<string, long>)stackObj;
            string signature = pars.Item1;
            long started = pars.Item2;
            WriteTrace(msg, CallEventType.FinishedCall, signature);
            WriteTimeTaken(signature, started);
        }

        public override void ExceptionInCall(IMethodCallMessage msg, Exception ex, object stackObj)
        {
            Tuple<string, long> pars = (Tuple<string, long>)stackObj;
            string signature = pars.Item1;
            long started = pars.Item2;
            // The base handler receives the signature string, not the tuple.
            base.ExceptionInCall(msg, ex, signature);
            WriteTimeTaken(signature, started);
        }

        private void WriteTimeTaken(string sgn, long started)
        {
            TimeSpan ts = new TimeSpan((started= (DateTime.Now.Ticks - started)));
            double millis = ts.TotalMilliseconds;
            // The double is truncated to int before dividing: 2345.7 ms gives 2 secs, 345
            // milliseconds.
            int secs = (int)millis / 1000;
            int ms = (int)millis % 1000;
            Utils.Log(NLog.Level.DEBUG, "Call duration:" + secs + " secs, " + ms + "milliseconds");
        }

    }
}
