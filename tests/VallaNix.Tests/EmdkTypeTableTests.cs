using System;
using System.Reflection;
using Android.Runtime;
using Xunit;

namespace VallaNix.Tests
{
    /// <summary>
    /// The Zebra EMDK binding's Java-to-.NET type table, registered as the Android runtime does at start.
    /// </summary>
    public class EmdkTypeTableTests
    {
        [Fact]
        public void JavaClassesResolveOnlyThroughTheirRegisteredPackagesTable()
        {
            typeof(Symbol.XamarinEMDK.Barcode.Scanner).Assembly.GetType("Java.Interop.__TypeRegistrations")
                .GetMethod("RegisterPackages", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);

            Assert.Equal(typeof(Symbol.XamarinEMDK.Barcode.Scanner), TypeManager.GetJavaToManagedType("com/symbol/emdk/barcode/Scanner"));
            // No entry in the barcode table.
            Assert.Null(TypeManager.GetJavaToManagedType("com/symbol/emdk/barcode/NoSuchClass"));
            // Listed in the simulscan table, but the binding has no such managed type.
            Assert.Null(TypeManager.GetJavaToManagedType("com/symbol/emdk/simulscan/SimulScanManager"));
            // A package nobody registered.
            Assert.Null(TypeManager.GetJavaToManagedType("com/example/Other"));
        }
    }
}
