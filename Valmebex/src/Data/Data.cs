using System;

namespace Valmebex.Data
{
    /// <summary>
    /// Enum describing the data type.
    /// </summary>
    public enum DataTypeEnum
    {
        None = 0,
        Flow,
        Pressure,
        Depth,
        Volume,
        Chlorine,
        Colour,
        Turbidity,
        Temperature,
        Rainfall,
        Conductivity,
        REDOX,
        pH,
        DissolvedOxygen,
        Height,
        ChangeOfState,
        Velocity,
        UVEnergy = 19,
        UVIntensity = 20,
        Unknown = 21
    }

    /// <summary>
    /// Enum describing the type of readings made.
    /// </summary>
    public enum ReadingsTypeEnum
    {
        Average = 0,
        Min = 1,
        Max = 2,
        /// <summary>
        /// Value relates to the total that occurred during 
        /// the period.  The total is reset at the start of each
        /// period.
        /// </summary>
        PeriodTotal = 3,
        /// <summary>
        /// Value relates to total that occurred up until that point 
        /// in time, i.e. cumulative total.  
        /// </summary>
        CumulativeTotal = 4,
        Comparison = 5,
        Unknown = 6
    }
}
