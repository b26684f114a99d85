// Stand-in for a row of the Realm database: the stored state of one object, which every managed
// instance of it shares.
using System;
using System.Collections.Generic;

namespace Realms
{
    internal sealed class RealmRow
    {
        private List<WeakReference<RealmObject>> _aliases;

        public RealmRow(ObjectMetadata metadata, RealmObject owner)
        {
            Metadata = metadata;
            Owner = owner;
        }

        public ObjectMetadata Metadata { get; }

        /// <summary>
        /// The instance queries return. A plain class keeps the row's values in it.
        /// </summary>
        public RealmObject Owner { get; }

        /// <summary>
        /// The values of a woven object, by property name.
        /// </summary>
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public bool Removed { get; set; }

        /// <summary>
        /// The state at the last commit; null for a row added in the running transaction.
        /// </summary>
        public object[] Committed { get; set; }

        /// <summary>
        /// Other instances of a plain class that were added with update onto this row; they keep
        /// their own values, which each commit brings in line with the owner's.
        /// </summary>
        public void AddAlias(RealmObject alias)
        {
            (_aliases ??= new List<WeakReference<RealmObject>>()).Add(new WeakReference<RealmObject>(alias));
        }

        public List<RealmObject> Aliases()
        {
            var aliases = new List<RealmObject>();
            _aliases?.RemoveAll(reference =>
            {
                if (reference.TryGetTarget(out var alias))
                {
                    aliases.Add(alias);
                    return false;
                }
                return true;
            });
            return aliases;
        }
    }
}
