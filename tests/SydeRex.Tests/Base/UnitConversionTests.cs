/*
 * Checks Unit.ConvertUnits and TryConvertUnits on decimal, double and sequences: scaling within a
 * unit group, temperature by function pairs, pass-through of equal units and of -9999.99, failure
 * across groups, and names drawn from resources.
 */
using System.Linq;
using Valmebex.Data;
using Xunit;

namespace SydeRex.Tests.Base
{
    public class UnitConversionTests
    {
        [Fact]
        public void ConvertsThroughTheBaseUnitOfTheGroup()
        {
            // 1 L/s is 3600 L/h at 3600 s per hour, and 3600 L/h is 3.6 m³/h at 1000 L per m³.
            Assert.Equal(3600m, Unit.ConvertUnits(1m, UnitsEnum.LitresPerSecond, UnitsEnum.LitresPerHour));
            Assert.Equal(3.6m, Unit.ConvertUnits(3600m, UnitsEnum.LitresPerHour, UnitsEnum.CubicMetresPerHour));
            Assert.Equal(0.5, Unit.ConvertUnits(500.0, UnitsEnum.MilliMetres, UnitsEnum.Metres), 9);
            Assert.Equal(1m, Unit.ConvertUnits(1000m, UnitsEnum.MicroSiemens, UnitsEnum.MilliSiemens));
            // Function pairs (temperature) rather than multipliers.
            Assert.Equal(212m, Unit.ConvertUnits(100m, UnitsEnum.DegreesCentigrade, UnitsEnum.DegreesFarenheit));
            Assert.Equal(100m, Unit.ConvertUnits(212m, UnitsEnum.DegreesFarenheit, UnitsEnum.DegreesCentigrade));
            // 100 °C gives 100 × 9/5 + 32 = 212 °F and back, and 0 °C plus 273.15 gives kelvin.
            Assert.Equal(273.15m, Unit.ConvertUnits(0m, UnitsEnum.DegreesCentigrade, UnitsEnum.DegreesKelvin));
        }

        [Fact]
        public void SameUnitAndNoReadingValuesPassUnchanged()
        {
            Assert.Equal(7m, Unit.ConvertUnits(7m, UnitsEnum.Watt, UnitsEnum.Watt));
            // -9999.99 is left as is even from metres to feet, and in a sequence only the other
            // element is scaled, 2 m to 2000 mm.
            Assert.Equal(-9999.99, Unit.ConvertUnits(-9999.99, UnitsEnum.Metres, UnitsEnum.Feet));
            Assert.Equal(new[] { 2000m, -9999.99m },
                Unit.ConvertUnits(new[] { 2m, -9999.99m }, UnitsEnum.Metres, UnitsEnum.MilliMetres).ToArray());
        }

        [Fact]
        public void UnitsWithoutACommonGroupThrowOrFailTheTry()
        {
            var ex = Assert.Throws<UnitConversionException>(() => Unit.ConvertUnits(1m, UnitsEnum.Litres, UnitsEnum.Metres));
            Assert.Equal(UnitsEnum.Litres, ex.From);
            Assert.Equal(UnitsEnum.Metres, ex.To);

            // On failure the out value is the input, 5.0, not zero.
            Assert.False(Unit.TryConvertUnits(5.0, UnitsEnum.Watt, UnitsEnum.Volts, out double result));
            Assert.Equal(5.0, result);
            Assert.True(Unit.TryConvertUnits(1m, UnitsEnum.CubicMetres, UnitsEnum.Litres, out decimal litres));
            Assert.Equal(1000m, litres);
        }

        // Names come from the library's own resources (Language.resx).
        [Fact]
        public void UnitAndDataTypeNamesComeFromTheLibraryResources()
        {
            Assert.Equal("m", Unit.GetDescription(UnitsEnum.Metres));
            Assert.Equal(UnitsEnum.LitresPerHour, Unit.Parse("lt./hour").Enum);
            Assert.Equal("Dissolved Oxygen", new DataType(DataTypeEnum.DissolvedOxygen).Description);
        }
    }
}
