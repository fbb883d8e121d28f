/*
 * Converts lists, dictionaries and arrays to and from a plain text form, read and written in the
 * invariant culture. The writers put one entry per line and separate array elements, or a key from
 * its value, with commas. The readers first pass the text through CleanupCsv, then split it into
 * entries. Array-typed entries go through ConvertToArray, and scalar entries go through
 * SerializationHelpers.ChangeType. The file also has a binary search that returns an insertion
 * point, and a check for generic type ancestry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    public static class CollectionHelpers
    {
        /// <summary>
        /// Matches a run of semicolons, carriage returns and line feeds, so "a;\r\nb" becomes one
        /// separator.
        /// </summary>
        static readonly Regex NLRE = new Regex( "[;\r\n]+" );

        /// <summary>
        /// Removes every space, including spaces inside values, and collapses separators to ';'.
        /// Trimming the ends stops Split from yielding empty first or last entries, so "1, 2\n3\n"
        /// becomes "1,2;3".
        /// </summary>
        static string CleanupCsv( this string csv )
        {
            csv = csv.Replace( " ", "" );
            csv = NLRE.Replace( csv, ";" );
            csv = csv.Trim( ';' );
            return csv;
        }

        public static void PopulateFromStringCsv<T>( this IList<T> list, string csv )
        {
            csv = CleanupCsv( csv );
            foreach (var str in csv.Split( ';' ))
            {
                if (!String.IsNullOrWhiteSpace( str ))
                {
                    // An array element type makes each entry a comma list, so "1,2;3,4" read into
                    // a List<int[]> gives {1,2} and {3,4}.
                    if (typeof( T ).IsArray)
                    {
                        T item = (T)ConvertToArray( str, typeof( T ).GetElementType() );
                        list.Add( item );
                    }
                    else
                    {
                        T item = SerializationHelpers .ChangeType<T>( str );
                        list.Add( item );
                    }
                }
            }
        }

        public static void PopulateFromStringCsv<TK, TV>( this IDictionary<TK, TV> dic, string csv ) where TK:IConvertible
        {
            csv = CleanupCsv( csv );
            foreach (var str in csv.Split( ';' ))
            {
                if (!String.IsNullOrWhiteSpace( str ))
                {
                    // The key ends at the first comma and the rest is the value, so "a,1,2" gives
                    // key "a" and value "1,2". Entries with no comma, or with a comma at index 0,
                    // are skipped.
                    var idx = str.IndexOf( ',' );
                    if (idx > 0)
                    {
                        var k = str.Substring( 0, idx );
                        var v = str.Substring( idx+1 );
                        TK key = SerializationHelpers.ChangeType<TK>( k );
                        if (typeof( TV ).IsArray)
                        {
                            TV item = (TV)ConvertToArray( v, typeof( TV ).GetElementType() );
                            // The indexer is used, so a repeated key keeps its last value instead
                            // of throwing.
                            dic[key] = item;
                        }
                        else
                        {
                            TV item = SerializationHelpers.ChangeType<TV>( v );
                            dic[key] = item;
                        }
                    }
                }
            }
        }

        public static string ToStringCsv<TV>( this IList<TV> list )
        {
            var sb = new StringBuilder();
            foreach (var key in list)
            {
                if (typeof( TV ).IsArray)
                {
                    sb.Append( ((Array)(object)key).ToStringCsv() );
                }
                else
                {
                    sb.Append( Convert.ToString( key, CultureInfo.InvariantCulture ) );
                }
                // Every entry, including the last, ends in "\n". The reader's trim drops that
                // final separator, and an empty list gives "".
                sb.Append( "\n" );
            }
            return sb.ToString();
        }

        public static string ToStringCsv<TK,TV>( this IDictionary<TK,TV> dic )
        {
            var sb = new StringBuilder();
            foreach (var kvp in dic)
            {
                sb.Append( Convert.ToString( kvp.Key, CultureInfo.InvariantCulture ) );
                sb.Append( "," );
                if (typeof( TV ).IsArray)
                {
                    sb.Append( ((Array)(object)kvp.Value).ToStringCsv() );
                }
                else
                {
                    sb.Append( Convert.ToString( kvp.Value, CultureInfo.InvariantCulture ) );
                }
                sb.Append( "\n" );
            }
            return sb.ToString();
        }


        public static void PopulateFromCsv<T>( this IList<T> list, string csv ) where T : IConvertible
        {
            csv = CleanupCsv( csv );
            // Commas, semicolons and line breaks all act as separators here, so "1,2\n3" becomes
            // the flat list 1, 2, 3.
            csv = csv.Replace( ';', ',' );
            foreach (var str in csv.Split( ',' ))
            {
                if (!String.IsNullOrWhiteSpace( str ))
                {
                    list.Add( SerializationHelpers.ChangeType<T>( str ) );
                }
            }
        }


        public static IEnumerable<string> ParseCsv( this string csv )
        {
            csv = CleanupCsv( csv );
            csv = csv.Replace( ';', ',' );
            return csv.Split( ',' ).Where( v => !String.IsNullOrWhiteSpace( v ) );
        }

        public static object ConvertToArray( this string s, Type elementType )
        {
            var strings = ParseCsv( s );

            // Count runs the lazy ParseCsv query once, and the foreach below runs it again.
            int count = strings.Count();
            var t = Array.CreateInstance( elementType, count );
            // Values are read in the invariant culture, as ToStringCsv writes them.
            var c = TypeDescriptor.GetConverter( elementType );

            var idx = 0;
            foreach (var strVal in strings)
            {
                if (!String.IsNullOrWhiteSpace( strVal ))
                {
                    // Uses the converter with no context and the invariant culture.
                    object converted = c.ConvertFromString( null, CultureInfo.InvariantCulture, strVal );
                    t.SetValue( converted, idx++ );
                }
            }

            return t;
        }

        public static string ToStringCsv( this Array arr )
        {
            var b = new StringBuilder();
            foreach (var e in arr)
            {
                b.Append( Convert.ToString( e, CultureInfo.InvariantCulture ) );
                b.Append( ',' );
            }
            // Drops the trailing comma. An empty array gives "".
            if (b.Length > 0)
                b.Remove(b.Length-1, 1);
            return b.ToString();
        }


        /// <summary>
        /// The list must be sorted ascending. The method returns the index of an equal element, or
        /// else the index where the value would keep the order. For {1,3,5} and 4: the middle is 1
        /// and 4&gt;3, so low becomes 2; the middle is 2 and 4&lt;5, so high becomes 1; the method
        /// returns 2. An empty list gives 0.
        /// </summary>
        public static int BinarySearch<T>( IList<T> list, T value ) where T : IComparable
        {
            var low = 0;
            var high = list.Count - 1;
            var comparer = Comparer<T>.Default;
            while (low <= high)
            {
                // Computing the middle this way keeps low+high from overflowing.
                var middle = low + (high - low) / 2;
                var comparison = comparer.Compare( value, list[middle] );
                if (comparison == 0)
                    return middle;
                if (comparison < 0)
                    high = middle - 1;
                else
                    low = middle + 1;
            }

            return low;
        }

        public static bool IsGenericTypeOf( this Type candidateType, Type genericType )
        {
            if (candidateType != null && genericType != null)
            {
                // Returns true if the type itself, any interface it implements, or any base class
                // up the chain is built from the open generic definition. For example, List<int>
                // matches typeof(IList<>) through its interfaces.
                return (candidateType.IsGenericType && (candidateType.GetGenericTypeDefinition() == genericType)) ||
                       candidateType.GetInterfaces().Any( i => i.IsGenericType && i.GetGenericTypeDefinition() == genericType ) ||
                       (candidateType.BaseType != null && candidateType.BaseType.IsGenericTypeOf( genericType ));
            }
            return false;
        }
    }
}
