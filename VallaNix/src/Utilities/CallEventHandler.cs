/*
 * Declares hooks around a method call on Target: BeforeCall returns an object, and AfterCall and
 * ExceptionInCall each take the call message plus an object. IHandlerAccess exposes an Android
 * Handler and a Thread.
 */
using System;
using System.Runtime.Remoting.Messaging;
using Android.OS;


namespace VallaNix.Utilities
{
    public interface ICallEventHandler
    {
        object Target { get; set; }
        void AfterCall(IMethodCallMessage msg, object stackObj);
        object BeforeCall(IMethodCallMessage msg);
        void ExceptionInCall(IMethodCallMessage msg, Exception ex, object stackObj);
    }

    public interface IHandlerAccess
    {
        Handler Handler { get; }
        System.Threading.Thread HandlerThread { get; }
    }
}
