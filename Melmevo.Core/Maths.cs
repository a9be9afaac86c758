using System;

namespace Melmevo.Core
{
    /// <summary>
    /// How one value stands to another. Equal is the zero value.
    /// </summary>
    public enum ValueIs
    {
        Equal = 0,
        Less,
        Greater
    }

    public static class Maths
    {
        /// <summary>
        /// The relative difference below which two values count as equal.
        /// </summary>
        private const double RelativeTolerance = 1E-9;

        /// <summary>
        /// Compare two values, treating values that differ only by floating-point rounding as equal
        /// </summary>
        /// <param name="value1">The first value</param>
        /// <param name="value2">The second value</param>
        /// <returns>Less if value1 is less than value2, Equal if they are the same, or Greater if value1 is greater than value2</returns>
        public static ValueIs Compare(double value1, double value2)
        {
            if (Math.Abs(value1 - value2) <= RelativeTolerance * Math.Max(Math.Abs(value1), Math.Abs(value2)))
            {
                return ValueIs.Equal;
            }
            return (value1 < value2) ? ValueIs.Less : ValueIs.Greater;
        }
    }
}
