/*
 * Realm-persisted record of a working-time entry, keyed by a string Guid and tied to a user and a
 * route. Each property checks IsManaged. An unmanaged object keeps its value in a private backing
 * field and raises a change notification. A managed object reads and writes through the Realm
 * accessors instead. When an unmanaged object is stored, the nested RealmHelper copies the backing
 * fields into the realm through the property setters, and it supplies Guid as the primary key.
 * Start and end times are plain strings, so this class imposes no date format.
 */
using System;
using Realms;
using System.Reflection;

namespace VallaNix
{
    [Preserve(AllMembers = true)]
    [Woven(typeof(RealmWorkingTime.RealmHelper))]
    public class RealmWorkingTime : RealmObject, IReflectableType
    {
        [Preserve()]
        public RealmWorkingTime()
        {

        }
        /// <summary>
        /// Every new object gets a distinct random key at construction, so callers need not assign
        /// one before storing it.
        /// </summary>
        private string _guid = System.Guid.NewGuid().ToString();

        [Preserve()]
        [PrimaryKey]
        [WovenProperty]
        public string Guid
        {
            get
            {
                // Once managed, the backing field is no longer read. A value set before the object
                // was stored is visible only after CopyToRealm has written it.
                return IsManaged ? GetStringValue("Guid") : _guid;
            }

            set
            {
                if (!IsManaged)
                {
                    _guid = value;
                    RaisePropertyChanged("Guid");
                    return;
                }
                // Because Guid is the primary key, the managed write goes through the unique-value
                // setter rather than SetStringValue.
                SetStringValueUnique("Guid", value);
            }
        }


        /// <summary>
        /// Indexed, so queries that filter on UserIdent can use the Realm index.
        /// </summary>
        private string _userIdent = null;
        [Preserve]
        [Indexed]
        [WovenProperty]
        public string UserIdent
        {
            get
            {
                return IsManaged ? GetStringValue("UserIdent") : _userIdent;
            }

            set
            {
                if (!IsManaged)
                {
                    _userIdent = value;
                    RaisePropertyChanged("UserIdent");
                    return;
                }
                SetStringValue("UserIdent", value);
            }
        }
        private long _routeId = 0;
        [Preserve]
        [WovenProperty]
        public long RouteId
        {
            get
            {
                // The Realm accessor returns a RealmInteger wrapper, which is cast to a plain long
                // here.
                return IsManaged ? (long)GetRealmIntegerValue<long>("RouteId") : _routeId;
            }

            set
            {
                if (!IsManaged)
                {
                    _routeId = value;
                    RaisePropertyChanged("RouteId");
                    return;
                }
                SetRealmIntegerValue<long>("RouteId", value);
            }
        }
        private string _startDt = null;
        [Preserve()]
        [WovenProperty]
        public string StartDt
        {
            get
            {
                return IsManaged ? GetStringValue("StartDt") : _startDt;
            }

            set
            {
                if (!IsManaged)
                {
                    _startDt = value;
                    RaisePropertyChanged("StartDt");
                    return;
                }
                SetStringValue("StartDt", value);
            }
        }
        private string _endDt = null;
        [Preserve()]
        [Indexed]
        [WovenProperty]
        public string EndDt
        {
            get
            {
                return IsManaged ? GetStringValue("EndDt") : _endDt;
            }

            set
            {
                if (!IsManaged)
                {
                    _endDt = value;
                    RaisePropertyChanged("EndDt");
                    return;
                }
                SetStringValue("EndDt", value);
            }
        }
        private string _Description = null;
        [Preserve()]
        [WovenProperty]
        public string Description
        {
            get
            {
                return IsManaged ? GetStringValue("Description") : _Description;
            }

            set
            {
                if (!IsManaged)
                {
                    _Description = value;
                    RaisePropertyChanged("Description");
                    return;
                }
                SetStringValue("Description", value);
            }
        }
        /// <summary>
        /// Defaults to false. With skipDefaults, CopyToRealm leaves a false value unwritten.
        /// </summary>
        private bool _neetToSynchronizeWithBackend = false;
        [Preserve()]
        [WovenProperty]
        public bool NeetToSynchronizeWithBackend
        {
            get
            {
                return IsManaged ? GetBooleanValue("NeetToSynchronizeWithBackend") : _neetToSynchronizeWithBackend;
            }

            set
            {
                if (!IsManaged)
                {
                    _neetToSynchronizeWithBackend = value;
                    RaisePropertyChanged("NeetToSynchronizeWithBackend");
                    return;
                }
                SetBooleanValue("NeetToSynchronizeWithBackend", value);
            }
        }
        #region weaving helper for Legacy Xamarin
        /// <summary>
        /// Supplies reflection info through TypeInfoHelper so that IReflectableType consumers see
        /// this class's members.
        /// </summary>
        public System.Reflection.TypeInfo GetTypeInfo()
        {
            return TypeInfoHelper.GetInfo<RealmWorkingTime>();
        }

        /// <summary>
        /// Bound to the class by the Woven attribute. Realm calls it to create instances, copy
        /// unmanaged state and read the primary key.
        /// </summary>
        private class RealmHelper : global::Realms.Weaving.IRealmObjectHelper
        {
            #region Implementation of IRealmObjectHelper

            [Preserve]
            public RealmHelper()
            {
            }

            public RealmObject CreateInstance()
            {
                // Returns an unmanaged object whose Guid backing field is already filled with a
                // new random value.
                return new global::VallaNix.RealmWorkingTime();
            }

            [Preserve]
            public void CopyToRealm(RealmObject instance, bool update, bool skipDefaults)
            {
                var target = (global::VallaNix.RealmWorkingTime)instance;
                if (!skipDefaults || target._userIdent != null)
                {
                    target.UserIdent = target._userIdent;
                }
                // For example, with skipDefaults true, a _routeId of 0 is skipped while 42 is
                // written. With skipDefaults false, both are written.
                if (!skipDefaults || target._routeId != 0L)
                {
                    target.RouteId = target._routeId;
                }
                if (!skipDefaults || target._startDt != null)
                {
                    target.StartDt = target._startDt;
                }
                if (!skipDefaults || target._endDt != null)
                {
                    target.EndDt = target._endDt;
                }
                if (!skipDefaults || target._Description != null)
                {
                    target.Description = target._Description;
                }
                if (!skipDefaults || target._neetToSynchronizeWithBackend != false)
                {
                    target.NeetToSynchronizeWithBackend = target._neetToSynchronizeWithBackend;
                }
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                value = default(object);
                bool hasPrimaryKey = false;

                var target = (global::VallaNix.RealmWorkingTime)instance;
                value = target.Guid;
                hasPrimaryKey = true;

                return hasPrimaryKey;
            }
            #endregion
        }
        #endregion
    }   

}
