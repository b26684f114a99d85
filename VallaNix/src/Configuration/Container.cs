/*
 * Builds the dependency container once and opens a shared lifetime scope; Init must run before
 * Scope is used, and End disposes it.
 */
using NLog;
using Autofac;
using VallaNix.UI.Fragments;

namespace VallaNix.Configuration
{
    public class Container
    {
        private static IContainer Cntnr;
        public static ILifetimeScope Scope;

        public static void Init()
        {
            Cntnr = ContainerConfig.Configure();
            Scope = Cntnr.BeginLifetimeScope();
        }

        public static void End()
        {
            Scope.Dispose();
        }
    }
}
