/*
 * Binds one attributed property of an options instance to its command-line settings and writes
 * parsed text into that property through reflection. The constructor copies the attribute's data
 * and derives the display fields, and HelpTag builds the label used in the help listing.
 * CommandLineParser.Parse calls SetDefaultValue on each option before reading any argument, then
 * SetValue for each matching argument. IsSet records whether a non-default value arrived, and
 * Parse uses it to report required options that were never given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace LANDALIA.TalteRo.CommandLine
{
    /// <summary>
    /// CommandLineOption maps between a CommandLineOptionAttribute and a PropertyInfo. It also tracks
    /// additional status items that cannot be stored in the CommandLineOptionAttribute because it is immutable.
    /// </summary>
    public sealed class CommandLineOption
    {
        /// <summary>
        /// Runs once per attributed property, from Parse, with the instance whose property will be
        /// written.
        /// </summary>
        internal CommandLineOption(CommandLineOptionsBase instance, PropertyInfo property, CommandLineOptionAttribute attribute)
        {
            HelpText = attribute.HelpText;
            Instance = instance;
            Property = property;
            DefaultValue = attribute.DefaultValue;
            IsOptional = attribute.IsOptional;
            CategoryName = attribute.CategoryName;

            // The aliases are copied into a new array, so later edits to the attribute's list do
            // not change this option's Aliases.
            if (attribute.Aliases.Count > 0)
            {
                string[] strings = new string[ attribute.Aliases.Count ];

                for (int i = 0; i < attribute.Aliases.Count; ++i)
                {
                    strings[ i ] = attribute.Aliases[ i ];
                }

                Aliases = new ReadOnlyCollection<string>( strings );
            }
            else
            {
                // An empty collection rather than null lets HelpTag, the help writer and the alias
                // map read Count and enumerate without checks.
                Aliases = new ReadOnlyCollection<string>( new List<string>() );
            }

            // With no ArgumentName, an option without aliases shows its type name and an aliased
            // one shows its property name; an int property Count with no aliases gives "Int32".
            ArgumentName = attribute.ArgumentName ??
                (Aliases.Count == 0 ? property.PropertyType.Name : property.Name);

            // For an enum with members Red and Green, the help text "Colour." becomes "Colour.
            // [Red, Green]".
            if (Property.PropertyType.IsEnum)
            {
                var enumValues = Enum.GetNames( Property.PropertyType );
                HelpText = HelpText + " [" + string.Join( ", ", enumValues ) + "]";
            }
        }

        public string HelpText { get; private set; }

        public bool IsOptional { get; private set; }

        public object DefaultValue { get; private set; }

        public ReadOnlyCollection<string> Aliases { get; private set; }

        public bool IsSet { get; private set; }

        public PropertyInfo Property { get; private set; }

        public string RawArgument { get; private set; }

        public string AliasUsed { get; private set; }

        public string CategoryName { get; private set; }

        public string ArgumentName { get; private set; }

        /// <summary>
        /// The help for /? gives "?", since it is a bool with alias "?"; the int property Count
        /// above gives "Count:Int32".
        /// </summary>
        public string HelpTag
        {
            get
            {
                string str = Aliases.Count == 0 ? Property.Name : Aliases[ 0 ];

                if (Property.PropertyType != typeof(bool))
                {
                    str += ":" + ArgumentName;
                }

                return str;
            }
        }

        internal CommandLineOptionsBase Instance { get; private set; }

        /// <summary>
        /// An argument from the command line always counts as set.
        /// </summary>
        internal void SetValue(string value, string aliasUsed, string rawArgument)
        {
            SetValue( value, aliasUsed, rawArgument, false );
        }

        internal void SetValue(string value, string aliasUsed, string rawArgument, bool isDefault)
        {
            AliasUsed = aliasUsed;
            RawArgument = rawArgument;

            // String is tested first, so a string option given with no value is set to null rather
            // than raising an error.
            if (Property.PropertyType == typeof(string))
            {
                Property.SetValue( Instance, value, null );
            }
            else if ((value == null) && (Property.PropertyType == typeof(bool)))
            {
                // A bare bool switch such as /Debug means true; "/Debug:false" falls through to
                // bool.Parse.
                Property.SetValue( Instance, true, null );
            }
            else if (typeof(IList<string>).IsAssignableFrom( Property.PropertyType ))
            {
                // A list property collects values, so each repeat of the option appends one more
                // entry; the list is created on first use if the property is null.
                var list = (IList<string>)Property.GetValue( Instance, null );
                if (list == null)
                {
                    list = new List<string>();
                    Property.SetValue( Instance, list, null );
                }

                if (value != null)
                {
                    list.Add( value );
                }
            }
            else if (Property.PropertyType.IsEnum)
            {
                if (value == null)
                {
                    throw new CommandLineParseException( "Cannot parse a null value to a '" + Property.PropertyType.Name + "' enum." );
                }

                object v;
                try
                {
                    // Matching ignores case, so "red" sets Red.
                    v = Enum.Parse( Property.PropertyType, value, true );
                }
                catch (ArgumentException)
                {
                    throw new CommandLineParseException( "Cannot parse the value '" + value + "' to a '" + Property.PropertyType.Name + "' enum." );
                }

                Property.SetValue( Instance, v, null );
            }
            else if (value != null)
            {
                // Other types need a public static Parse(string); an exception thrown inside it
                // comes back wrapped in TargetInvocationException, which Parse unwraps into
                // Errors.
                MethodInfo parseMethod = CommandLineParser.GetTypeParseMethod( Property.PropertyType );
                object safeValue = parseMethod.Invoke( null, new object[] { value } );
                Property.SetValue( Instance, safeValue, null );
            }
            else
            {
                // Reached when a type other than string, bool, list or enum is given with no
                // value.
                throw new InvalidOperationException( "Unrecognized command line argument format: '" + rawArgument + "'." );
            }

            // Defaults pass isDefault as true, so they leave IsSet unchanged.
            if (!isDefault)
            {
                IsSet = true;
            }
        }

        /// <summary>
        /// When DefaultValue is null, the type's own default is sent back through SetValue as text.
        /// </summary>
        internal void SetDefaultValue()
        {
            if (DefaultValue == null)
            {
                SetValue( TypeExtensions.GetDefault( Property.PropertyType ).ToSafeString(), null, null, true );
            }
            else
            {
                var t = DefaultValue.GetType();
                // perfectly acceptable
                if (t == Property.PropertyType)
                {
                    Property.SetValue( Instance, DefaultValue, null );
                }
                //special case string type
                else if (Property.PropertyType == typeof(string))
                {
                    Property.SetValue( Instance, DefaultValue.ToString(), null );
                }
                //try the implicit parser for the type before giving up
                else
                {
                    // A default of another type is parsed from its text, so an int 5 on a long
                    // property goes through long.Parse("5").
                    SetValue( DefaultValue.ToString(), null, null, true );
                }

                // Resetting IsSet keeps a default from satisfying a required option.
                IsSet = false;
            }
        }
    }
}
