using System;
using System.Reflection;
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;

namespace LANDALIA.TalteRo.CommandLine
{
    /// <summary>
    /// This class is used for parsing command line arguments to the application for assignment to an
    /// instance.
    /// </summary>
    public static class CommandLineParser
    {
        /// <summary>
        /// This implementation attempts to find a type's Parse method. If no such parse method exists,
        /// a CommandLineParseException is thrown.
        /// </summary>
        internal static MethodInfo GetTypeParseMethod(Type type)
        {
            // Looks for a public static Parse(string), the pattern used by int, DateTime, Guid and
            // similar types.
            MethodInfo parseMethod = type.GetMethod( "Parse",
                BindingFlags.Static | BindingFlags.Public,
                null, new[] { typeof(string) }, null );

            // The return type must be assignable to the property type, so a Parse that returns
            // something else is rejected.
            if (parseMethod == null || !type.IsAssignableFrom( parseMethod.ReturnType ))
            {
                throw new CommandLineParseException( "Cannot parse a string to a '" + type.FullName +
                                                     "' type. Type does not define a '" + type.Name + " Parse( string ) method." );
            }

            return parseMethod;
        }

        private static string GetRequiredOptionError<T>(CommandLineOption o)
            where T : CommandLineOptionsBase
        {
            return "The required option '" + o.Property.Name + "' was not set.";
        }
    }
}
