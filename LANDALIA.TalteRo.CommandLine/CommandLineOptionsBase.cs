/*
 * Serves as the base for an application's options and holds the state that Parse fills in: the
 * option maps, the collected errors and the two built-in switches Help and Debug. Options are
 * looked up by property name or alias in upper case, so the lookup ignores case.
 * WriteHelpToConsole prints any errors, then a header built from the entry assembly's attributes,
 * then each option grouped by category with wrapped help text. The maps are null until Parse
 * assigns OptionMap, so the lookups and the help writer need an instance created by Parse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace LANDALIA.TalteRo.CommandLine
{
    /// <summary>
    /// Base class for the options of an application that are filled in from the command line.
    /// </summary>
    public abstract class CommandLineOptionsBase
    {
        /// <summary>
        /// Keyed by upper-cased property name only; the help writer reads this map so that each
        /// option is listed once.
        /// </summary>
        [NotNull] Dictionary<string, CommandLineOption> optionMap;
        /// <summary>
        /// Holds property names plus every upper-cased alias, all pointing at shared
        /// CommandLineOption objects; it is used for argument lookup.
        /// </summary>
        [NotNull] Dictionary<string, CommandLineOption> expandedOptionMap;

        protected CommandLineOptionsBase()
        {
            // Starts empty so HasErrors is false before any parse.
            Errors = new ReadOnlyCollection<string>( new string[ 0 ] );
        }

        public CommandLineOption this[[NotNull] string alias]
        {
            // Throws KeyNotFoundException for an unknown alias; TryGetOption is the non-throwing
            // form.
            get { return expandedOptionMap[ alias.ToUpperInvariant() ]; }
        }

        internal Dictionary<string, CommandLineOption> OptionMap
        {
            set
            {
                optionMap = value;
                // Rebuilt in full each time the setter runs.
                expandedOptionMap = new Dictionary<string, CommandLineOption>( value.Count );

                foreach (var command in value)
                {
                    expandedOptionMap.Add( command.Key, command.Value );
                    foreach (var alias in command.Value.Aliases)
                    {
                        // Dictionary.Add throws ArgumentException if an alias repeats a property
                        // name or another alias, compared without case.
                        expandedOptionMap.Add( alias.ToUpperInvariant(), command.Value );
                    }
                }
            }
        }

        /// <summary>
        /// This property returns true if the /Help or the /? options were passed to the application.
        /// </summary>
        [CommandLineOption( "Displays the help.", "?", IsOptional = true, DefaultValue = false )]
        public bool Help { get; set; }

        /// <summary>
        /// Help and Debug are ordinary options, so every derived class gets /Help, /? and /Debug,
        /// each false by default.
        /// </summary>
        [SuppressMessage( "Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode" )]
        [SuppressMessage( "Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flag" )]
        [CommandLineOption( "Enables debug mode.", IsOptional = true, DefaultValue = false )]
        public bool Debug { get; set; }

        /// <summary>
        /// The errors that occurred while parsing the command line. 
        /// </summary>
        public ReadOnlyCollection<string> Errors { get; internal set; }

        /// <summary>
        /// Returns true if there were any errors parsing the command line.
        /// </summary>
        public bool HasErrors
        {
            // Parse assigns Errors only after every argument and required-option check, so this is
            // final once Parse returns.
            get { return this.Errors.Count > 0; }
        }

        /// <summary>
        /// This property builds the program description, based on the assembly's attributes. 
        /// It is called from the WriteHelpToConsole() function.
        /// </summary>
        [NotNull]
        public virtual string ProgramDescription
        {
            get
            {
                var sb = new StringBuilder();
                // get the properties                 
                string product = string.Empty;
                string description = string.Empty;
                string copyright = string.Empty;
                string version = string.Empty;

                foreach (object o in Assembly.GetEntryAssembly().GetCustomAttributes( false ))
                {
                    AssemblyDescriptionAttribute descriptionAttribute;
                    AssemblyCopyrightAttribute copyrightAttribute;
                    AssemblyTitleAttribute titleAttribute;
                    AssemblyFileVersionAttribute fileVersionAttribute;
                    if ((descriptionAttribute = o as AssemblyDescriptionAttribute) != null)
                    {
                        description = descriptionAttribute.Description;
                    }
                    else if ((copyrightAttribute = o as AssemblyCopyrightAttribute) != null)
                    {
                        // The © sign is shown as "(c)".
                        copyright = copyrightAttribute.Copyright.Replace( "©", "(c)" );
                    }
                    else if ((titleAttribute = o as AssemblyTitleAttribute) != null)
                    {
                        product = titleAttribute.Title;
                    }
                    else if ((fileVersionAttribute = o as AssemblyFileVersionAttribute) != null)
                    {
                        version = fileVersionAttribute.Version;
                    }
                }

                if (!string.IsNullOrEmpty( product ))
                {
                    sb.Append( product ).Append( " " );
                }
                if (!String.IsNullOrEmpty( version ))
                {
                    sb.Append( "v" ).AppendLine( version );
                }
                else
                {
                    // With no version the title line is still ended, and the final Trim drops any
                    // leading or trailing blank lines.
                    sb.AppendLine();
                }
                if (!string.IsNullOrEmpty( copyright ))
                {
                    sb.AppendLine( copyright );
                }
                if (!string.IsNullOrEmpty( description ))
                {
                    sb.AppendLine().AppendLine( description );
                }

                return sb.ToString().Trim();
            }
        }

        /// <summary>
        /// Looks up the option with the given alias.
        /// </summary>
        public bool TryGetOption(string alias, [NotNull] out CommandLineOption option)
        {
            // Both property names and aliases match here, with case ignored, for example "help",
            // "HELP" or "?".
            return expandedOptionMap.TryGetValue( alias.ToUpperInvariant(), out option );
        }

        /// <summary>
        /// Displays the parameters in console output.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate" )]
        public virtual void WriteHelpToConsole()
        {
            string remainingHelpText = null;
            // ConsoleManager does all the coloured output below.
            ConsoleManager console = new ConsoleManager();

            if (HasErrors)
            {
                console.WriteError( "One or more errors occurred in the command line:" );
                foreach (var error in Errors)
                {
                    console.WriteError( " * " + error );
                }
                console.WriteError( String.Empty );
            }

            // write out the program description         
            string headerLine = new string( '-', Console.WindowWidth - 1 );
            console.WriteLine( headerLine, ConsoleColor.Green );
            console.WriteLine( ProgramDescription );
            console.WriteLine( headerLine, ConsoleColor.Green );

            // write out the arguments
            var entryAssembly = Assembly.GetEntryAssembly();
            console.Write( "Usage: " );
            console.Write( Path.GetFileName( entryAssembly.Location ) );
            console.WriteLine( " [options]" );
            console.WriteLine();

            // Options are grouped by CategoryName and sorted within each group by property name;
            // the categories themselves follow dictionary order.
            var categories = new Dictionary<string, SortedList<string, CommandLineOption>>();
            var maxHelpTagLength = 0;

            foreach (var option in optionMap.Values)
            {
                maxHelpTagLength = Math.Max( maxHelpTagLength, option.HelpTag.Length );

                SortedList<string, CommandLineOption> options;
                if (!categories.TryGetValue( option.CategoryName, out options ))
                {
                    options = new SortedList<string, CommandLineOption>();
                    categories.Add( option.CategoryName, options );
                }
                options.Add( option.Property.Name, option );
            }
            // The two extra columns fit the "/" prefix and one leading space; with the tags "?"
            // and "Debug" the width is 7, giving "     /?" and " /Debug".
            maxHelpTagLength += 2;

            foreach (var categoryName in categories.Keys)
            {
                console.WriteLine( "::", ConsoleColor.White );
                console.WriteLine( ":: " + categoryName, ConsoleColor.White );
                console.WriteLine( "::", ConsoleColor.White );
                console.WriteLine();

                var options = categories[ categoryName ];
                foreach (var option in options)
                {
                    // PadLeft right-aligns every tag so that all the " :: " separators line up.
                    console.Write( (@"/" + option.Value.HelpTag).PadLeft( maxHelpTagLength, ' ' ) + " :: ",
                        ConsoleColor.Green );
                    string helpText = option.Value.HelpText;

                    // The first alias is already in the tag, so the list appears only when there
                    // are more.
                    if (option.Value.Aliases.Count > 1)
                    {
                        helpText += " (Aliases: " + string.Join( ", ", option.Value.Aliases.ToArray() ) + ")";
                    }

                    // Text is wrapped to the width left after the tag column and the " :: "
                    // separator; the rest comes back through remainingHelpText and is printed on
                    // indented continuation lines.
                    helpText = helpText.SplitAtLength( Math.Min( helpText.Length, Console.WindowWidth - ( maxHelpTagLength + 5 ) ),
                        out remainingHelpText );
                    // The first segment completes the line begun by the tag.
                    Console.WriteLine( helpText );

                    // Each continuation line is indented by a blank tag column and separator; with
                    // an 80-column window and a width of 7, each segment holds at most 68
                    // characters.
                    while (!string.IsNullOrEmpty( remainingHelpText ))
                    {
                        helpText = remainingHelpText.SplitAtLength( Math.Min( remainingHelpText.Length,
                            Console.WindowWidth - ( maxHelpTagLength + 5 ) ),
                            out remainingHelpText );
                        console.Write( new string( ' ', maxHelpTagLength ) + " :: ", ConsoleColor.Green );
                        console.WriteLine( helpText );
                    }
                }

                // A blank line separates each category from the next.
                console.WriteLine();
            }
        }
    }
}
