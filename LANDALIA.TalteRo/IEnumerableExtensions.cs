using System;
using System.Collections;
using System.Collections.Generic;

namespace LANDALIA.TalteRo
{
    /// <summary>
    /// Extensions for the <see cref="IEnumerable"/> related classes.
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Gets the length of the longest <see cref="String"/> in the 
        /// specified enumeration.
        /// </summary>
        /// <param name="collection">The enumerable collection.</param>
        /// <returns>The value of the largest length in the enumerable.</returns>
        public static int MaxLength(this IEnumerable<string> collection)
        {
            int max = 0;
            foreach (string s in collection)
            {
                // A null string in the collection throws NullReferenceException. An empty
                // collection gives 0.
                if (s.Length > max)
                {
                    max = s.Length;
                }
            }
            return max;
        }


        /// <summary>
        /// Converts the specified non generic collection using the specified converter.
        /// </summary>
        /// <typeparam name="TResult">The result type.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="converter">The converter.</param>
        /// <returns>An enumeration of the results where each object is converted to the specified type.</returns>
        public static IEnumerable<TResult> Convert<TResult>(this IEnumerable collection, Func<object,TResult> converter)
        {
            // Conversion is deferred and runs again on each enumeration of the result.
            foreach (object o in collection)
            {
                yield return converter(o);
            }
        }

        /// <summary>
        /// For each element in the collection performs the specified action.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the collection.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="action">The action to perform.</param>
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {

            // Runs at once, unlike Convert. A null collection throws NullReferenceException.
            foreach (T o in collection)
            {
                action(o);
            }

        }
    }
}
