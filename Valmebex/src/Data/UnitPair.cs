namespace Valmebex.Data
{
    // Represents a unit in a unit group and the rule that converts from the base unit
    // and back again.
    class UnitPair
    {
        public UnitsEnum Unit { get; private set; }

        UnitConversionDelegate m_FromBase = null;
        UnitConversionDelegate m_ToBase = null;

        internal UnitPair(UnitsEnum unit, UnitConversionDelegate fromBase, UnitConversionDelegate toBase)
        {
            this.Unit = unit;
            this.m_ToBase = toBase;
            this.m_FromBase = fromBase;
        }

        public UnitPair(UnitsEnum unit, decimal multiplier)
            : this(unit, (p => p * multiplier), (p => p / multiplier)) { }

        public decimal FromBase(decimal value)
        {
            return m_FromBase(value);
        }

        public decimal ToBase(decimal value)
        {
            return m_ToBase(value);
        }
    }
}
