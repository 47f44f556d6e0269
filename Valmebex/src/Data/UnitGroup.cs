using System;
using System.Collections.Generic;

namespace Valmebex.Data
{
    // Represents a group of units that can all be converted to and from each other.
    // Useful for storing collections of the Units class and performing conversions.
    class UnitGroup
    {
        public UnitsEnum BaseUnit { get; private set; }

        public DataTypeEnum DataType { get; private set; }

        public Dictionary<UnitsEnum, UnitPair> Units { get; private set; }

        internal UnitGroup(UnitsEnum baseUnit, DataTypeEnum dataType, params UnitPair[] unitsPairs)
        {
            //
            // Store the base unit
            //
            BaseUnit = baseUnit;
            DataType = dataType;

            //
            // Initialise units map with a one-to-one conversion for the base unit
            //
            Units = new Dictionary<UnitsEnum, UnitPair>();
            Units.Add(BaseUnit, new UnitPair(baseUnit, Decimal.One));

            //
            // Loop over all unit pairs given
            //
            foreach(var pair in unitsPairs)
            {
                if (!Units.ContainsKey(pair.Unit))
                    Units.Add(pair.Unit, pair);
            }
        }

        public bool IsConvertable(UnitsEnum unit)
        {
            return Units.ContainsKey(unit) || (BaseUnit == unit);
        }

        public decimal ConvertUnits(decimal mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits)
        {
            //
            // Check if the units are in the group, if so, convert.
            //
            if(IsConvertable(eCurrentUnits) && IsConvertable(eNewUnits))
            {
                decimal calculation = mReading;

                //
                // Fetch the conversion pairs. If they don't exist, it's an identity conversion with the
                // base unit.
                //
                UnitPair current = Units.ContainsKey(eCurrentUnits) ? Units[eCurrentUnits] : Units[BaseUnit];
                UnitPair destination = Units.ContainsKey(eNewUnits) ? Units[eNewUnits] : Units[BaseUnit];

                if (Units.ContainsKey(eNewUnits))
                    destination = Units[eNewUnits];

                return destination.FromBase(current.ToBase(calculation));
            }
            else
                throw new Exception("Unit group does not contain source or destination units.");
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", DataType.ToString(), BaseUnit.ToString());
        }
    }
}
