using System;
using System.Collections.Generic;
using System.Globalization;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// Used in various Save/Open file routines that are in DSA250 and AWG501.
    /// </summary>
    public static class SerializationHelpers
    {
        /// <summary>
        /// Change type of a given object.
        /// </summary>
        /// <typeparam name="T">The type to change to.</typeparam>
        /// <param name="obj">The object to change.</param>
        /// <returns>The object with its type changed.</returns>
        public static T ChangeType<T>(this Object obj)
        {
            // Goes through Convert.ChangeType in the invariant culture, the form the CSV helpers
            // write, so the object must implement IConvertible unless it is already of type T. A
            // null object gives default(T) for a reference type and throws for a value type.
            return (T)Convert.ChangeType(obj, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a generic dimension comma seperated string to a T[] array
        /// </summary>
        /// <typeparam name="T">A signed or unsigned instance of Int32 or Int64</typeparam>
        /// <param name="s">A string to be converted to a generic array</param>
        /// <returns>An array of items in the input string</returns>
        public static T[] ConvertToArray<T>(this String s) where T : IConvertible
        {
            List<T> result = new List<T>();
            // Parsing, and how empty input is handled, are left to
            // CollectionHelpers.PopulateFromCsv. This method only turns the filled list into an
            // array.
            CollectionHelpers.PopulateFromCsv<T>(result, s);
            return result.ToArray();
        }

        /// <summary>
        /// Extension method that checks IEEE754:NaN and infinity (double.IsNan and Double.IsInfinity)
        /// </summary>
        /// <param name="value">Value you wish to evaluate.</param>
        /// <returns>True if the value is a number. False otherwise.</returns>
        public static bool IsNumber(this double value)
        {
            // Only finite values return true; NaN and both infinities return false.
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}
