using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace LANDALIA.TalteRo
{
    /// <summary>
    /// Extension methods for the <see cref="Object"/>.
    /// </summary>
    public static class ObjectExtensions
    {
        #region Fields

        /// <summary>
        /// Static method to convert an <see cref="Object"/> to a <see cref="String"/>.
        /// </summary>
        private static Func<object, string> StringConverter;

        /// <summary>
        /// Static method to convert an <see cref="Object"/> to a dump <see cref="String"/>.
        /// </summary>
        private static Func<object, string> DumpConverter;
        #endregion

        #region Object Methods
        /// <summary>
        /// A safe version of <see cref="Object.ToString"/> where it
        /// will not throw a <see cref="NullReferenceException"/> if 
        /// the object is null.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The result of <see cref="Object.ToString"/> if 
        /// <paramref name="value"/> is not null, otherwise null.</returns>
        public static string ToSafeString(this object value)
        {
            // Null maps to null, not to an empty string.
            if (value == null)
            {
                return null;
            }

            return value.ToString();
        }

        /// <summary>
        /// Returns true if the first value is equal to any one of the valuse 
        ///  in the following object array, false if it is not.
        /// </summary>
        /// <param name="value">The first value to compare against.</param>
        /// <param name="values">A list of match values.</param>
        /// <returns>True if one of the values matches</returns>
        public static bool EqualsAny(this object value, params object[] values)
        {
            // The cast sends the array to the IEnumerable overload instead of calling this method
            // again.
            return EqualsAny(value, (IEnumerable)values);
        }

        /// <summary>
        /// Returns true if the first value is equal to any one of the valuse 
        ///  in the following enumerable collection, false if it is not.
        /// </summary>
        /// <param name="value">The first value to compare against.</param>
        /// <param name="values">A list of match values.</param>
        /// <returns>True if one of the values matches</returns>
        public static bool EqualsAny(this object value, IEnumerable values)
        {
            // A lone string is one value to compare against, not a sequence of characters.
            if (values is string)
            {
                return Object.Equals(value, values);
            }

            // Object.Equals treats two nulls as equal, so a null value matches a null entry. A
            // null values collection throws on enumeration.
            foreach (object o in values)
            {
                if (Object.Equals(value, o))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a string dump of the value.
        /// </summary>
        /// <param name="item">The item to dump.</param>
        /// <returns>A string listing the public properties of the item and their values.</returns>
        public static string GetObjectDump(this object item)
        {
            StringBuilder sb = new StringBuilder();
            
            // A null item gives the text "<null>" rather than an exception.
            if (item == null)
            {
                sb.Append("<null>");
            }
            else
            {
                // Only public instance properties are read. Indexed properties are left out, as
                // they have no value without index arguments.
                PropertyInfo[] properties = item.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty)
                    .Where(p => p.GetIndexParameters().Length == 0).ToArray();
                // Values are tracked by reference. A later property that returns the very same
                // object is printed as "<Already dumpped>".
                HashSet<object> alreadyDumpedItems = new HashSet<object>(ReferenceEqualityComparer.Instance);

                foreach (PropertyInfo pi in properties)
                {
                    object propObj = pi.GetValue(item, null);

                    sb.Append(pi.Name + " = ");

                    if (propObj != null && alreadyDumpedItems.Contains(propObj))
                    {
                        sb.AppendLine("<Already dumpped>");
                    }
                    else
                    {

                        if (propObj == null)
                        {
                            sb.AppendLine("<null>");
                        }
                        else if (typeof(IDictionary).IsAssignableFrom(pi.PropertyType))
                        {

                            IDictionary d = (IDictionary)propObj;

                            sb.AppendLine();
                            // Keys and values are read in the dictionary's own enumeration order,
                            // so the i-th key lines up with the i-th value.
                            List<string> keys = new List<string>(
                                d.Keys.Convert(o => o == null ? "<null>" : o.ToString()));

                            List<string> values = new List<string>(
                                d.Values.Convert(o => o == null ? "<null>" : o.ToString()));

                            // Keys are padded to the longest key so the separators line up. For
                            // example, with keys "a" and "abc" both rows put " | " at column 5.
                            int max = keys.MaxLength();

                            for (int i = 0; i < keys.Count; i++)
                            {
                                sb.AppendLine("  " + keys[i].PadRight(max) + " | " + values[i]);
                            }
                        }
                        else
                        {
                            sb.AppendLine(propObj.ToString());
                        }

                        if (propObj != null)
                        {
                            alreadyDumpedItems.Add(propObj);
                        }
                    }
                }
            }

            return sb.ToString();

        }

        #endregion
    }
}
