using System;
using System.Collections.Generic;
using JetBrains.Annotations;


namespace LANDALIA.TalteRo.CommandLine
{
    /// <summary>
    /// This attribute, when applied to a property of a class that derives from CommandLineOptionsBase which is then
    /// passed to CommandLineParser.Parse<T>, will have that property's value replaced with the value passed 
    /// on the command line, as if it were passed into a constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CommandLineOptionAttribute : Attribute
    {
        public const string DefaultCategoryName = "General Options";

        /// <summary>
        /// The aliases are copied into a new list, so later changes to the array passed in do not
        /// reach the attribute. An empty alias list is allowed; the option is then shown under its
        /// property name.
        /// </summary>
        public CommandLineOptionAttribute(string helpText, params string[] aliases)
        {
            HelpText = helpText;
            // Options without an explicit category are grouped under "General Options" in the help
            // output.
            CategoryName = DefaultCategoryName;

            Aliases = new List<string>( aliases.Length );
            foreach (var alias in aliases)
            {
                Aliases.Add( alias );
            }
        }

        [NotNull]
        public string HelpText { get; private set; }

        [NotNull]
        public IList<string> Aliases { get; private set; }

        public bool IsOptional { get; set; }

        public object DefaultValue { get; set; }

        public string CategoryName { get; set; }

        public string ArgumentName { get; set; }
    }
}
