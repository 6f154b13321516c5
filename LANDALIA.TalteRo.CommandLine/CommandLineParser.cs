using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
        /// Creates a T and fills its option properties from the arguments, each given as
        /// /name:value or -name:value, where name is an alias or the property name in any case. A
        /// bool switch may stand alone. Errors are collected into the instance's Errors in the
        /// order they are met instead of being thrown.
        /// </summary>
        public static T Parse<T>(string[] args)
            where T : CommandLineOptionsBase, new()
        {
            var instance = new T();
            var optionMap = new Dictionary<string, CommandLineOption>();
            var errors = new List<string>();

            foreach (PropertyInfo property in typeof(T).GetProperties( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic ))
            {
                var attribute = (CommandLineOptionAttribute)Attribute.GetCustomAttribute( property, typeof(CommandLineOptionAttribute) );
                if (attribute != null)
                {
                    optionMap.Add( property.Name.ToUpperInvariant(), new CommandLineOption( instance, property, attribute ) );
                }
            }

            instance.OptionMap = optionMap;
            foreach (var option in optionMap.Values)
            {
                option.SetDefaultValue();
            }

            foreach (string arg in args)
            {
                if (arg.Length < 2 || (arg[ 0 ] != '/' && arg[ 0 ] != '-'))
                {
                    errors.Add( "The argument '" + arg + "' is not an option." );
                    continue;
                }

                // The value is all that follows the first ':', so it may hold ':' itself.
                int separator = arg.IndexOf( ':' );
                string name = separator < 0 ? arg.Substring( 1 ) : arg.Substring( 1, separator - 1 );
                string value = separator < 0 ? null : arg.Substring( separator + 1 );

                CommandLineOption option;
                if (!instance.TryGetOption( name, out option ))
                {
                    errors.Add( "Unknown option '" + name + "'." );
                    continue;
                }

                try
                {
                    option.SetValue( value, name, arg );
                }
                catch (TargetInvocationException ex)
                {
                    errors.Add( ex.InnerException.Message );
                }
                catch (CommandLineParseException ex)
                {
                    errors.Add( ex.Message );
                }
                catch (InvalidOperationException ex)
                {
                    errors.Add( ex.Message );
                }
            }

            foreach (var option in optionMap.Values)
            {
                if (!option.IsOptional && !option.IsSet)
                {
                    errors.Add( GetRequiredOptionError<T>( option ) );
                }
            }

            instance.Errors = new ReadOnlyCollection<string>( errors );
            return instance;
        }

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
