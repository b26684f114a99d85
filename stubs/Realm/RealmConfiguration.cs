// Stand-in for Realm .NET's RealmConfiguration, Migration and MigrationCallbackDelegate (Realms).
// The path only names the in-memory store; nothing is written to it, so a Realm always starts
// empty and the migration callback is never called.
using System;
using System.IO;

namespace Realms
{
    public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

    public class RealmConfiguration
    {
        /// <summary>
        /// The Realm is "default.realm" in the personal folder, as on a device.
        /// </summary>
        public RealmConfiguration()
        {
            DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "default.realm");
        }

        public string DatabasePath { get; }

        public ulong SchemaVersion { get; set; }

        public MigrationCallbackDelegate MigrationCallback { get; set; }
    }

    /// <summary>
    /// Handed to the migration callback when a stored schema is older than the configuration's.
    /// </summary>
    public class Migration
    {
        internal Migration()
        {
        }
    }
}
