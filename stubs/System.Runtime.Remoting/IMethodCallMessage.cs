// Stand-in for System.Runtime.Remoting.Messaging.IMethodCallMessage (Mono's remoting call message), which .NET lacks.
namespace System.Runtime.Remoting.Messaging
{
    /// <summary>
    /// A method call as the call hooks see it: the called type and method and the arguments.
    /// </summary>
    public interface IMethodCallMessage
    {
        string TypeName { get; }

        string MethodName { get; }

        object[] Args { get; }
    }
}
