/*
 * Converts numeric readings between measurement units and turns units into display text and back.
 * BuildUnitGroups runs once from the static constructor and fills a static array of UnitGroup
 * objects, each joining a base unit and a data type to conversion pairs. Every ConvertUnits
 * overload funnels into the decimal-sequence version, which takes the first group accepting both
 * units and hands each value to it, passing the LoggingFunction.NO_VALUE sentinel through
 * unchanged. Unit wraps one UnitsEnum value, with implicit conversions both ways, equality and
 * ordering by that value, localized descriptions and attribute-based abbreviations that Parse
 * matches against.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using Valmebex.Utilities;

namespace Valmebex.Data
{
    /// <summary>
    /// Values are explicit and have gaps, such as 27–28 and 49–52; Index exposes these numbers and
    /// CompareTo orders by them, so an existing member's number decides its sort position.
    /// </summary>
    public enum UnitsEnum
    {
        None = 0,
        [UnitDetails( "l/s" )]
        LitresPerSecond = 1,
        [UnitDetails( "l/h" )]
        LitresPerHour = 2,
        [UnitDetails( "m³/h" )]
        CubicMetresPerHour = 3,
        [UnitDetails( "m" )]
        Metres = 4,
        [UnitDetails( "Bar" )]
        Bar = 5,
        [UnitDetails("mm")]
        MilliMetres = 6,
        [UnitDetails("mBar")]
        MilliBar = 7,
        [UnitDetails( "m³" )]
        CubicMetres = 8,
        [UnitDetails("l")]
        Litres = 9,
        [UnitDetails("mg/l")]
        MilliGramsPerLitre = 10,
        [UnitDetails("Hazen")]
        Hazen = 11,
        [UnitDetails("NTU")]
        NTU = 12,
        [UnitDetails( "°C" )]
        DegreesCentigrade = 13,
        [UnitDetails( "°F" )]
        DegreesFarenheit = 14,
        [UnitDetails( "°K" )]
        DegreesKelvin = 15,
        [UnitDetails( "mm/h" )]
        MilliMetresPerHour = 16,
        
        [UnitDetails( "mm/d" )]
        MilliMetresPerDay = 17,
        [UnitDetails("µS")]
        MicroSiemens = 18,
        [UnitDetails("mS")]
        MilliSiemens = 19,
        [UnitDetails("V")]
        Volts = 20,
        [UnitDetails("m3/s")]
        CubicMetresPerSecond = 21,
        [UnitDetails("MLD")]
        MegaLitresPerDay = 22,
        [UnitDetails("US gal/m")]
        USGallonsPerMinute = 23,
        [UnitDetails("US gal/h")]
        USGallonsPerHour = 24,
        [UnitDetails("US Mgal/d")]
        USMegaGallonsPerDay = 25,
        [UnitDetails("US gal")]
        USGallons = 26,
        [UnitDetails("PSI")]
        PoundsPerSquareInch = 29,
        /// <summary>
        /// Unitless, OnOff, None and Unknown carry no UnitDetails attribute, so GetAbbreviation
        /// returns an empty string for them.
        /// </summary>
        Unitless = 30,
        [UnitDetails("cm")]
        Centimetres = 31,
        OnOff = 32,
        [UnitDetails("mA")]
        MilliAmps = 33,
        [UnitDetails("US gal/s")]
        USGallonsPerSecond = 34,
        [UnitDetails("US gal/d")]
        USGallonsPerDay = 35,
        [UnitDetails("ft³/s")]
        CubicFeetPerSecond = 36,
        [UnitDetails("ft³/m")]
        CubicFeetPerMinute = 37,
        [UnitDetails("ft³/h")]
        CubicFeetPerHour = 38,
        [UnitDetails("ft³/day")]
        CubicFeetPerDay = 39,
        [UnitDetails("ft³")]
        CubicFeet = 40,
        [UnitDetails("US Mgal")]
        USMegaGallons = 41,
        [UnitDetails("ft")]
        Feet = 42,
        [UnitDetails("in")]
        Inches = 43,
        [UnitDetails("mm/s")]
        MilliMetresPerSecond = 44,
        [UnitDetails("m/s")]
        MetresPerSecond = 45,
        [UnitDetails("ft/s")]
        FeetPerSecond = 46,
        [UnitDetails("in/s")]
        InchesPerSecond = 47,
        [UnitDetails("l/m")]
        LitresPerMinute = 48,
        [UnitDetails("W")]
        Watt = 53,
        [UnitDetails("WH")]
        WattHour = 54,
        [UnitDetails( "mW/cm²" )]
        MilliWattsPerCentimetreSquared = 55,
        [UnitDetails( "mJ/cm²" )]
        MilliJoulesPerCentimetreSquared = 56,
        [UnitDetails( "Kg/cm²" )]
        KilogramsPerCentimetreSquared = 57,
        [UnitDetails("MWH")]
        MegawattHour = 59,

        [UnitDetails ("mV")]
        MilliVolts = 60,

        [UnitDetails("kPa")]
        Kilopascals = 61,

        [UnitDetails("MPa")]
        Megapascals = 62,

        Unknown = 63
    }

    internal delegate decimal UnitConversionDelegate( decimal input );

    public class Unit : IComparable
    {
        /// <summary>
        /// Filled once by BuildUnitGroups; ConvertUnits walks it in order and stops at the first
        /// match, so the order of entries decides which group serves a unit that several groups
        /// share.
        /// </summary>
        private static UnitGroup[] UnitGroups = null;

        private static ResourceManager resourceManager;

        /// <summary>
        /// Array.Clone makes a shallow copy, so callers cannot replace slots of the static array,
        /// but the UnitGroup objects inside are the same shared instances.
        /// </summary>
        private static IEnumerable<UnitGroup> GetUnitGroups()
        {
            return (IEnumerable<UnitGroup>)UnitGroups.Clone();
        }

        /// <summary>
        /// Collects every unit that appears in any group, either as a pair key or as the base unit.
        /// Distinct removes repeats such as Metres, the base of three groups, or
        /// MilliGramsPerLitre, the base of two. Units in no group, such as Watt or OnOff, are left
        /// out, so TryParse cannot recognise them.
        /// </summary>
        private static List<Unit> GetAllUnits()
        {
            return GetUnitGroups()
                .SelectMany( p => p.Units.Keys.Concat( new UnitsEnum[] { p.BaseUnit } ) )
                .Distinct()
                .Select( p => new Unit( p ) )
                .ToList();
        }

        public Unit( UnitsEnum eDataType )
        {
            m_eDataUnitsType = eDataType;
        }

        /// <summary>
        /// A default-constructed Unit holds UnitsEnum.Unknown.
        /// </summary>
        public Unit()
            : this( UnitsEnum.Unknown )
        {
        }

        /// <summary>
        /// Runs once before Unit is first used, so UnitGroups is filled before any ConvertUnits
        /// call iterates it; ConvertUnits has no null check of its own.
        /// </summary>
        static Unit()
        {
            resourceManager = new ResourceManager( "PrimeWorks.CommonData.Language", typeof( Unit ).Assembly );

            BuildUnitGroups();
        }

        /// <summary>
        /// Because ConvertUnits takes the first group whose IsConvertable accepts both units, the
        /// order of the Add calls decides which table serves a unit listed in several groups. For
        /// example, MilliMetresPerSecond appears in both Rainfall and Velocity, and Metres is the
        /// base of Height, Depth and Pressure.
        /// </summary>
        private static void BuildUnitGroups()
        {
            var groups = new List<UnitGroup>();

            // Each factor is the amount of the paired unit equal to one litre per second. For
            // example, 1 l/s = 60 l/min = 3.6 m³/h, and 1 l/s = 0.0864 ML/d.
            groups.Add( new UnitGroup(
                UnitsEnum.LitresPerSecond,
                DataTypeEnum.Flow,
                new UnitPair( UnitsEnum.LitresPerMinute, 60m ),
                new UnitPair( UnitsEnum.LitresPerHour, 3600m ),
                new UnitPair( UnitsEnum.CubicMetresPerSecond, 0.001m ),
                new UnitPair( UnitsEnum.CubicMetresPerHour, 3.6m ),
                new UnitPair( UnitsEnum.MegaLitresPerDay, 0.0864m ),
                new UnitPair( UnitsEnum.USGallonsPerSecond, 0.264172052m ),
                new UnitPair( UnitsEnum.USGallonsPerMinute, 15.850323120m ),
                new UnitPair( UnitsEnum.USGallonsPerHour, 951.019387200m ),
                new UnitPair( UnitsEnum.USGallonsPerDay, 22824.465292800m ),
                new UnitPair( UnitsEnum.USMegaGallonsPerDay, 0.0228244652928m ),
                new UnitPair( UnitsEnum.CubicFeetPerSecond, 0.03531466670m ),
                new UnitPair( UnitsEnum.CubicFeetPerMinute, 2.118880m ),
                new UnitPair( UnitsEnum.CubicFeetPerHour, 127.1328m ),
                new UnitPair( UnitsEnum.CubicFeetPerDay, 3051.187200m ) ) );


            // Length and pressure units share one factor table keyed to one metre, and this same
            // array is passed to the Height, Depth and Pressure groups below. As a result, a
            // Metres reading in any of those groups can be turned into Bar, PSI or kPa as well as
            // into mm or ft.
            var distanceUnits = new UnitPair[]
                                        {
                new UnitPair( UnitsEnum.MilliMetres, 1000m ),
                new UnitPair( UnitsEnum.Feet, 3.2808399m ),
                new UnitPair( UnitsEnum.Inches, 39.3700787m ),
                new UnitPair( UnitsEnum.Centimetres, 100m ),
                new UnitPair( UnitsEnum.MilliBar, 98.0584m ),
                new UnitPair( UnitsEnum.PoundsPerSquareInch, 1.4223m ),
                new UnitPair( UnitsEnum.Bar, 0.0980584m ),
                new UnitPair( UnitsEnum.Kilopascals, 9.804139432m ),
                new UnitPair( UnitsEnum.Megapascals, 0.009804139432m ),
                new UnitPair( UnitsEnum.KilogramsPerCentimetreSquared, 0.099997246m )
            };

            groups.Add( new UnitGroup(
                UnitsEnum.Metres,
                DataTypeEnum.Height,
                distanceUnits ) );

            groups.Add( new UnitGroup(
                UnitsEnum.Metres,
                DataTypeEnum.Depth,
                distanceUnits ) );

            groups.Add( new UnitGroup(
                UnitsEnum.Metres,
                DataTypeEnum.Pressure,
                distanceUnits ) );

            // Volume factors are per cubic metre; for example, 1 m³ = 1000 l, and 1 m³ of US
            // gallons scaled by 10⁻⁶ gives the US Mgal factor.
            groups.Add( new UnitGroup(
                UnitsEnum.CubicMetres,
                DataTypeEnum.Volume,
                new UnitPair( UnitsEnum.Litres, 1000m ),
                new UnitPair( UnitsEnum.CubicFeet, 35.3146667m ),
                new UnitPair( UnitsEnum.USGallons, 264.172052m ),
                new UnitPair( UnitsEnum.USMegaGallons, 0.000264172052m ) ) );

            // The rainfall base is mm/h. One mm/h equals 24 mm/d and 1/3600 of a mm per second,
            // which is the 0.000277777778 factor.
            var rainFallUnit = new UnitGroup(
                UnitsEnum.MilliMetresPerHour,
                DataTypeEnum.Rainfall,
                new UnitPair( UnitsEnum.MilliMetresPerSecond, 0.000277777778m ),
                new UnitPair( UnitsEnum.MilliMetresPerDay, 24m ),
                new UnitPair( UnitsEnum.InchesPerSecond, 0.000010936133m ) );

            groups.Add( rainFallUnit );

            // The velocity factors are per metre per second, and the integer literals convert
            // implicitly to decimal. For example, 1 m/s = 1000 mm/s = 3 600 000 mm/h = 86 400 000
            // mm/d.
            groups.Add( new UnitGroup(
                UnitsEnum.MetresPerSecond,
                DataTypeEnum.Velocity,
                new UnitPair( UnitsEnum.MilliMetresPerSecond, 1000 ),
                new UnitPair( UnitsEnum.MilliMetresPerHour, 3600000 ),
                new UnitPair( UnitsEnum.MilliMetresPerDay, 86400000 ),
                new UnitPair( UnitsEnum.InchesPerSecond, 39.3700787m ),
                new UnitPair( UnitsEnum.FeetPerSecond, 3.28083990m ) ) );

            // These groups have no pairs, so each supplies no conversion factors; the Chlorine and
            // DissolvedOxygen groups share the mg/l base.
            groups.Add( new UnitGroup( UnitsEnum.Unitless, DataTypeEnum.pH ) );
            groups.Add( new UnitGroup( UnitsEnum.Hazen, DataTypeEnum.Colour ) );
            groups.Add( new UnitGroup( UnitsEnum.NTU, DataTypeEnum.Turbidity ) );
            groups.Add( new UnitGroup( UnitsEnum.MilliGramsPerLitre, DataTypeEnum.Chlorine ) );
            groups.Add( new UnitGroup( UnitsEnum.MilliGramsPerLitre, DataTypeEnum.DissolvedOxygen ) );
            groups.Add( new UnitGroup( UnitsEnum.Volts, DataTypeEnum.REDOX ) );

            // One microsiemens is 0.001 millisiemens.
            groups.Add( new UnitGroup( UnitsEnum.MicroSiemens, DataTypeEnum.Conductivity,
                new UnitPair( UnitsEnum.MilliSiemens, 0.001m ) ) );
            // Temperature scales have offsets, so these pairs take two functions instead of a
            // factor: the first maps Celsius to the paired scale and the second maps it back. For
            // example, 100 °C gives 100·9/5+32 = 212 °F, and (212−32)·5/9 returns 100. Likewise, 0
            // °C maps to 273.15 K.
            groups.Add( new UnitGroup( UnitsEnum.DegreesCentigrade, DataTypeEnum.Temperature,
                        new UnitPair( UnitsEnum.DegreesFarenheit,
                            ( decimal p ) => ( p*9m/5m+32m ),
                            ( decimal p ) => ( ( p-32m )*5m/9m ) ),
                        new UnitPair( UnitsEnum.DegreesKelvin,
                            ( decimal p ) => p + 273.15m,
                            ( decimal p ) => p - 273.15m
                        ) ) );

            groups.Add( new UnitGroup( UnitsEnum.MilliJoulesPerCentimetreSquared, DataTypeEnum.UVEnergy ) );
            groups.Add( new UnitGroup( UnitsEnum.MilliWattsPerCentimetreSquared, DataTypeEnum.UVIntensity ) );

            // The static field is assigned only after every group has been built.
            UnitGroups = groups.ToArray();
        }

        /// <summary>
        /// Returns the numeric enum value; for example, Metres gives 4 and Kilopascals gives 61.
        /// </summary>
        public int Index
        {
            get { return ( (int)m_eDataUnitsType ); }
        }

        /// <summary>
        /// Equals and GetHashCode both read this value, so changing it while the Unit is held in a
        /// hash set or used as a dictionary key breaks lookups for that entry.
        /// </summary>
        public UnitsEnum Enum
        {
            get
            {
                return m_eDataUnitsType;
            }
            set
            {
                m_eDataUnitsType = value;
            }
        }

        public string Description
        {
            get { return GetDescription(Enum); }
        }

        public string Abbreviation
        {
            get { return GetAbbreviation(Enum); }
        }

        private UnitsEnum m_eDataUnitsType = UnitsEnum.Unknown;

        /// <summary>
        /// The sentinel is checked before Convert.ToDecimal runs. Convert.ToDecimal throws
        /// OverflowException for NaN, infinities or magnitudes beyond the decimal range.
        /// </summary>
        public static double ConvertUnits( double mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits )
        {
            if ( mReading == LoggingFunction.NO_VALUE )
                    return mReading; // Don't convert this value.

            return Convert.ToDouble( ConvertUnits( Convert.ToDecimal( mReading ), eCurrentUnits, eNewUnits ) );
        }

        /// <summary>
        /// The double-to-decimal Select is lazy, but the decimal overload runs its group search at
        /// once. So an unconvertible pair of units throws UnitConversionException on the call
        /// itself, while per-value conversion waits until the result is enumerated.
        /// </summary>
        public static IEnumerable<double> ConvertUnits( IEnumerable<double> mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits )
        {
            return ConvertUnits( mReading.Select( p => Convert.ToDecimal( p ) ), eCurrentUnits, eNewUnits )
                    .Select( p => Convert.ToDouble( p ) );
        }

        /// <summary>
        /// Calls First on the one-element sequence, which forces the lazy conversion to run
        /// immediately.
        /// </summary>
        public static decimal ConvertUnits( decimal mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits )
        {
            if ( mReading == Convert.ToDecimal(LoggingFunction.NO_VALUE) ) return mReading; // Don't convert this value.

            return ConvertUnits( new decimal[] { mReading }, eCurrentUnits, eNewUnits ).First();
        }

        /// <summary>
        /// When both units are equal, the input sequence object itself is returned with nothing
        /// converted. Otherwise the group lookup happens now, and each value is converted only when
        /// the returned sequence is enumerated.
        /// </summary>
        public static IEnumerable<decimal> ConvertUnits( IEnumerable<decimal> mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits )
        {
            UnitGroup matchGroup = null;
            //  If the units are equal, do nothing.
            if( eCurrentUnits.Equals( eNewUnits ) )
            return mReading;

            //  Iterate through the unit types. Look for the one that has both the current units and the
            //  units that we want to change to.  This will be our unit conversion group.
            foreach (UnitGroup group in UnitGroups)
            {
                if ( group.IsConvertable( eCurrentUnits ) && group.IsConvertable( eNewUnits ) )
                {
                    matchGroup = group;
                    break;
                }
            }

            if ( matchGroup != null )
            {
                //  Knowing what group the conversion belongs in, we should now be able to convert one to the other.
                // Watch out for "no reading" values (-9999.99):
                return mReading.Select( p =>
                    {
                        // This second sentinel check is needed because sequence callers reach this
                        // method without passing through the single-value checks.
                        if( p == Convert.ToDecimal( LoggingFunction.NO_VALUE ) )
                            return p;
                        else
                            return matchGroup.ConvertUnits( p, eCurrentUnits, eNewUnits );
                    } );
            }
            else
                throw new UnitConversionException( eCurrentUnits, eNewUnits );
        }

        /// <summary>
        /// The catch takes every exception, including UnitConversionException and any error raised
        /// inside the group's conversion, because the decimal ConvertUnits enumerates its result
        /// through First. On failure, mResult holds the unconverted input.
        /// </summary>
        public static bool TryConvertUnits( decimal mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits, out decimal mResult )
        {
            try
            {
                mResult = ConvertUnits( mReading, eCurrentUnits, eNewUnits );
                return true;
            }
            catch
            {
                mResult = mReading;
                return false;
            }
        }

        /// <summary>
        /// Convert.ToDecimal runs before the inner try, so a NaN or out-of-range double raises
        /// OverflowException here rather than returning false.
        /// </summary>
        public static bool TryConvertUnits( double dReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits, out double mResult )
        {
            decimal mDecimalResult;
            if ( TryConvertUnits( Convert.ToDecimal(dReading), eCurrentUnits, eNewUnits, out mDecimalResult ) )
            {
                mResult = Convert.ToDouble( mDecimalResult );
                return true;
            }
            else
            {
                // After a failure the inner call has set mDecimalResult to the input, so mResult
                // is the original reading.
                mResult = Convert.ToDouble( mDecimalResult );
                return false;
            }
        }

        /// <summary>
        /// Returns the keys of every group with this data type, and repeats are not removed. The
        /// result is lazy, so it is recomputed on each enumeration.
        /// </summary>
        public static IEnumerable<Unit> UnitsFromDataType( DataTypeEnum dataType )
        {
            return GetUnitGroups()
                .Where( u => u.DataType == dataType )
                .SelectMany(
                    u => u.Units.Keys,
                    ( u, k ) => new Unit( k ) );
        }

        /// <summary>
        /// Keeps only groups of this data type that accept the given unit, then lists all their
        /// keys. For example, Depth with Metres yields the shared distance table's units.
        /// </summary>
        public static IEnumerable<Unit> GetConvertibleUnits( DataTypeEnum dataType, UnitsEnum unit )
        {
            return GetUnitGroups()
                .Where( u => u.DataType == dataType && u.IsConvertable( unit ) )
                .SelectMany(
                    u => u.Units.Keys,
                    ( u, k ) => new Unit( k ) );
        }

        /// <summary>
        /// Dereferences value, so converting a null Unit throws NullReferenceException.
        /// </summary>
        public static implicit operator UnitsEnum( Unit value )
        {
            return value.m_eDataUnitsType;
        }

        public static implicit operator Unit( UnitsEnum value )
        {
            return new Unit( value );
        }

        public override string ToString()
        {
            return GetDescription(Enum);
        }

        public string ToString(CultureInfo culture)
        {
            return GetDescription( Enum, culture );
        }

        /// <summary>
        /// This method returns a string corresponding to the UnitsEnum enumerated data type.
        /// 
        /// This is useful if you want to display the units but as a string (for example on graph axis label).
        /// </summary>
        public static string GetDescription( UnitsEnum eDataUnits )
        {
            return GetDescription( eDataUnits, CultureInfo.CurrentUICulture );
        }

        /// <summary>
        /// Looks up a resource named sUnit_ plus the enum member name, such as sUnit_Metres, in the
        /// requested culture. When the resource is absent, GetString returns null, and the name
        /// comes back in angle brackets, as in &lt;Metres&gt;.
        /// </summary>
        public static string GetDescription( UnitsEnum eDataUnits, CultureInfo culture )
        {
            string description = Language.ResourceManager.GetString( String.Format( "sUnit_{0}", eDataUnits.ToString() ) , culture);

            if( description == null )
            {
                return ( "<" + eDataUnits.ToString() + ">" );
            }
            return description;
        }

        /// <summary>
        /// This method returns the abbreviation string, corresponding to the UnitsEnum enumerated data type.  For example
        /// if the UnitsEnum is LitresPerHour, this method will return "l/h".
        /// 
        /// This is useful if you want to display the units but as a string (for example on graph axis label).
        /// </summary>
        public static string GetAbbreviation( UnitsEnum eDataUnits )
        {
            // Reads the UnitDetails attribute on the enum member; for example, CubicMetresPerHour
            // yields "m³/h".
            UnitDetails ud = AttributeHelper.GetEnumValueAttribute<UnitDetails>( eDataUnits );

            if ( ud != null ) return ud.Abbreviation;
            return string.Empty;
        }

        /// <summary>
        /// Throws FormatException whenever TryParse finds no match.
        /// </summary>
        public static Unit Parse(string text)
        {
            Unit result = null;
            if (!TryParse(text, out result))
                throw new FormatException("Unrecognised Unit string.");
            return result;
        }

        /// <summary>
        /// For each unit from GetAllUnits, tests in turn the abbreviation, the invariant-culture
        /// description and the current-UI-culture description, using case-sensitive ordinal string
        /// equality. The first unit that matches on any of these wins, and the scan rebuilds the
        /// unit list on every call.
        /// </summary>
        public static bool TryParse(string text, out Unit result)
        {
            result = null;

            foreach (Unit unit in GetAllUnits())
            {
                if (unit.Abbreviation == text)
                {
                    result = unit;
                    return true;
                }

                if (unit.ToString(CultureInfo.InvariantCulture) == text)
                {
                    result = unit;
                    return true;
                }

                if (unit.Description == text)
                {
                    result = unit;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Two Units are equal when they hold the same enum value. A non-Unit argument, including
        /// null, falls back to reference equality and so returns false.
        /// </summary>
        public override bool Equals( object obj )
        {
            if ( obj is Unit )
            {
                return (obj as Unit).Enum.Equals( this.Enum );
            }

            return base.Equals( obj );
        }

        /// <summary>
        /// Hashes the same enum value that Equals compares, so equal Units give equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return Enum.GetHashCode();
        }

        #region IComparable Members

        /// <summary>
        /// Orders Units by their numeric enum value, for example Metres (4) before Bar (5). A null
        /// or non-Unit argument returns 0, so it is treated as equal.
        /// </summary>
        public int CompareTo( object obj )
        {
            if ( obj is Unit )
            {
                Unit other = obj as Unit;

                if ( this.Enum == other.Enum ) return 0;
                else
                {
                    if ( this.Enum > other.Enum ) return 1;
                    else return -1;
                }
            }
            else return 0;
        }

        #endregion
    }
}
