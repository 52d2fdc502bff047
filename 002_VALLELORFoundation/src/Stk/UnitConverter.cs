/*
 * Turns distance unit names into StkEphemerisFile.DistanceUnit values and units into factors that
 * convert a distance to meters. Both tables are static dictionaries built once when the type is
 * initialized and only read afterwards. A name is parsed with GetUnitFromName, and the result
 * feeds GetConversionFactorToMeters; for example "Kilometers" gives Kilometers, whose factor
 * 1000.0 turns 2.5 into 2500 meters.
 */
using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Stk
{
    internal sealed class UnitConverter

    {
        #region DistanceUnit

        private const string METER = "METER";
        private const string METERS = "METERS";
        private const string KILOMETER = "KILOMETER";
        private const string KILOMETERS = "KILOMETERS";
        private const string KILOFEET = "KILOFEET";
        private const string KILOFOOT = "KILOFOOT";
        private const string FEET = "FEET";
        private const string FOOT = "FOOT";
        private const string NAUTICALMILE = "NAUTICALMILE";
        private const string NAUTICALMILES = "NAUTICALMILES";
        private const string STATUTEMILE = "STATUTEMILE";
        private const string STATUTEMILES = "STATUTEMILES";

        private static Dictionary<StkEphemerisFile.DistanceUnit, double> s_conversionFactorsToMeters
            = CreateConversionFactorsToMeters();

        private static Dictionary<string, StkEphemerisFile.DistanceUnit> s_distanceUnits
            = CreateDistanceUnitsLookupTable();

        /// <summary>
        /// Returns null rather than throwing when the name is not in the table, so callers can
        /// report their own error; a null name makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static StkEphemerisFile.DistanceUnit? GetUnitFromName(string name)
        {
            StkEphemerisFile.DistanceUnit unit;

            if (!s_distanceUnits.TryGetValue(name, out unit))
            {
                return null;
            }

            return unit;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for any unit missing from the factor table.
        /// </summary>
        public static double GetConversionFactorToMeters(StkEphemerisFile.DistanceUnit distanceUnit)
        {
            return s_conversionFactorsToMeters[distanceUnit];
        }

        private static Dictionary<StkEphemerisFile.DistanceUnit, double> CreateConversionFactorsToMeters()
        {
            // Factors are meters per unit: a foot is 0.3048, so a kilofoot is 1000 × 0.3048 =
            // 304.8; the integer 1852 is stored as 1852.0.
            return new Dictionary<StkEphemerisFile.DistanceUnit, double>()
            {
                { StkEphemerisFile.DistanceUnit.Meters, 1.0 },
                { StkEphemerisFile.DistanceUnit.Kilometers, 1000.0 },
                { StkEphemerisFile.DistanceUnit.Kilofeet, 304.8 },
                { StkEphemerisFile.DistanceUnit.Feet, 0.3048 },
                { StkEphemerisFile.DistanceUnit.NauticalMiles, 1852 },
                { StkEphemerisFile.DistanceUnit.StatuteMiles, 1609.344 }
            };
        }

        private static Dictionary<string, StkEphemerisFile.DistanceUnit> CreateDistanceUnitsLookupTable()
        {
            // With the invariant ignore-case comparer, "meters", "METERS" and "Meters" all find
            // the same entry.
            Dictionary<string, StkEphemerisFile.DistanceUnit> lookupTable = new Dictionary<string, StkEphemerisFile.DistanceUnit>(StringComparer.InvariantCultureIgnoreCase);

            // Singular and plural spellings map to the same unit, so each unit accepts both forms.
            lookupTable[METER] = StkEphemerisFile.DistanceUnit.Meters;
            lookupTable[METERS] = StkEphemerisFile.DistanceUnit.Meters;

            lookupTable[KILOMETER] = StkEphemerisFile.DistanceUnit.Kilometers;
            lookupTable[KILOMETERS] = StkEphemerisFile.DistanceUnit.Kilometers;

            lookupTable[KILOFEET] = StkEphemerisFile.DistanceUnit.Kilofeet;
            lookupTable[KILOFOOT] = StkEphemerisFile.DistanceUnit.Kilofeet;

            lookupTable[FEET] = StkEphemerisFile.DistanceUnit.Feet;
            lookupTable[FOOT] = StkEphemerisFile.DistanceUnit.Feet;

            lookupTable[NAUTICALMILE] = StkEphemerisFile.DistanceUnit.NauticalMiles;
            lookupTable[NAUTICALMILES] = StkEphemerisFile.DistanceUnit.NauticalMiles;

            lookupTable[STATUTEMILE] = StkEphemerisFile.DistanceUnit.StatuteMiles;
            lookupTable[STATUTEMILES] = StkEphemerisFile.DistanceUnit.StatuteMiles;

            return lookupTable;
        }
        #endregion
    }
}
