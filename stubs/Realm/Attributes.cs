// Stand-in for Realm .NET's attributes (Realms): Preserve, PrimaryKey, Indexed, Ignored, Backlink,
// the weaver's Woven and WovenProperty, and the RealmClass mark the app puts on RealmDrop.
using System;

namespace Realms
{
    /// <summary>
    /// Keeps members from the linker. Nothing is linked here, so it only carries its settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }

        public PreserveAttribute()
        {
        }

        public PreserveAttribute(bool allMembers, bool conditional)
        {
            AllMembers = allMembers;
        }
    }

    /// <summary>
    /// The property is the primary key: Find looks objects up by it, Add with update merges by it
    /// and no two objects of a class may share it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// The property is indexed for queries; the in-memory store has no indexes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IndexedAttribute : Attribute
    {
    }

    /// <summary>
    /// The property is not stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoredAttribute : Attribute
    {
    }

    /// <summary>
    /// The property holds the objects whose link or list property named here points at this object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class BacklinkAttribute : Attribute
    {
        public string Property { get; }

        public BacklinkAttribute(string property)
        {
            Property = property;
        }
    }

    /// <summary>
    /// Marks a class woven by the Realm weaver and names its IRealmObjectHelper.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WovenAttribute : Attribute
    {
        public Type HelperType { get; }

        public WovenAttribute(Type helperType)
        {
            HelperType = helperType;
        }
    }

    /// <summary>
    /// Marks a woven property, which keeps its value through RealmObject's accessors once managed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WovenPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a Realm model class; every RealmObject subclass is one anyway.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RealmClassAttribute : Attribute
    {
    }
}
