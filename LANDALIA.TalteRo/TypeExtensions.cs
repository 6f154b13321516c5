using System;

namespace LANDALIA.TalteRo
{
    /// <summary>
    /// Extensions to the <see cref="Type"/> class.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Returns the default value of the <see cref="Type"/>.
        /// This method performs akin to the built in "default" keyword in C#.
        /// if the type is a value-type then the result is the results of the <see cref="Activator.CreateInstance(Type)"/>.
        /// Otherwise, the value returned is null for reference-types.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The default value of the type.</returns>
        /// <example>
        /// <code>
        /// public void TestGetDefault()
        /// {
        ///   int value = 5;
        ///   Assert.AreEqual(0, value.GetType().GetDefault());
        /// 
        ///   string stringValue ="";
        ///   Assert.IsNull(stringValue.GetType().GetDefault());
        /// }
        /// </code>
        /// </example>
        public static Object GetDefault(this Type type)
        {
            // For value types, Activator creates the zeroed instance, matching what default(T)
            // gives.
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }
    }
}
