/*
 * Maps the unit spellings a hazardous-material quantity may carry to one display unit each,
 * matching spellings case-insensitively. The static table is the only source, and GetUiUnit and
 * AreUnitsEquivalent search it through each entry's IsEquivalent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNix
{
    internal class HazardousMaterialUnit
    {
        private static HazardousMaterialUnit[] units = new[]
        {
            new HazardousMaterialUnit
            {
                UiUnit = "t",
                EquivalentUnits = new[]{ "t", "tn" },
            },
            new HazardousMaterialUnit
            {
                UiUnit = "kg",
                EquivalentUnits = new[]{ "kg" },
            },
            new HazardousMaterialUnit
            {
                UiUnit = "m³",
                EquivalentUnits = new[]{ "m³", "m3" },
            },
        };

        /// <summary>
        /// Starts with an empty string for no unit, so the list reads "", "t", "kg", "m³".
        /// </summary>
        public static IList<string> UiUnits { get; } = new[] { string.Empty }.Concat(units.Select(u => u.UiUnit)).ToList();


        public static string GetUiUnit(string equivalentUnit)
        {
            // Returns null for a spelling no entry knows, e.g. "TN" gives "t" but "lb" gives null.
            return units.FirstOrDefault(u => u.IsEquivalent(equivalentUnit))?.UiUnit;
        }

        public static bool AreUnitsEquivalent(string unit1, string unit2)
        {
            if (string.IsNullOrEmpty(unit1) || string.IsNullOrEmpty(unit2))
            {
                return false;
            }
            if (string.Equals(unit1, unit2, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            // Finds the entry for unit1 and tests unit2 against it, e.g. "tn" and "T" are
            // equivalent while "kg" and "m3" are not; null or empty on either side is always
            // false.
            var unit = units.FirstOrDefault(u => u.IsEquivalent(unit1));
            return unit?.IsEquivalent(unit2) ?? false;
        }





        public string UiUnit { get; private set; }
        public string[] EquivalentUnits { get; private set; }
        public bool IsEquivalent(string unit) => EquivalentUnits.Contains(unit, StringComparer.InvariantCultureIgnoreCase);
    }
}
