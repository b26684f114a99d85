using System;
using Realms;

#pragma warning disable 169

namespace VallaNix
{
    /// <summary>
    /// Preserve keeps the properties Realm reads by reflection from being removed by the linker.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RealmPackage : RealmObject
    {
        /// <summary>
        /// Indentification Code is Transport Information field DDFFFF in OmniUnion
        /// 
        /// DD means Package Type Ident on backend
        /// FFFF means "loose lane"
        /// </summary>
        [Preserve]
        public string IdentificationCode { get; set; }
        
        /// <summary>
        /// Package Type Ident
        /// </summary>
        [Preserve]
        public string PackageTypeIdent { get; set; }
    }
}
