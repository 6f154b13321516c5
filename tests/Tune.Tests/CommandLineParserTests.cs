/*
 * Checks CommandLineParser.Parse against a small options class. It covers how prefixes, aliases
 * and names in any case map to properties, and how defaults and the Debug and Help flags the class
 * inherits are filled. It also checks that bad arguments become messages in Errors rather than
 * stopping the parse.
 */
using LANDALIA.TalteRo.CommandLine;
using Xunit;

namespace LANDALIA.TalteRo.CommandLine.Tests
{
    public class CommandLineParserTests
    {
        public enum Speed
        {
            Slow,
            Fast
        }

        public class Options : CommandLineOptionsBase
        {
            [CommandLineOption( "How fast.", "s" )]
            public Speed Speed { get; set; }

            /// <summary>
            /// Number can be set as n or count, and when it is left out the test expects its
            /// DefaultValue of 3.
            /// </summary>
            [CommandLineOption( "How many.", "n", "count", IsOptional = true, DefaultValue = 3 )]
            public int Number { get; set; }

            /// <summary>
            /// Target has no alias, and the test sets it through its property name written in upper
            /// case.
            /// </summary>
            [CommandLineOption( "Where to.", IsOptional = true )]
            public string Target { get; set; }
        }

        [Fact]
        public void AliasesAndPropertyNamesInAnyCaseSetTheValuesAndDefaultsFillTheRest()
        {
            // Both / and - work as prefixes, and a value may itself hold a colon, as c:/out shows,
            // so only the first colon separates name from value; /debug is a flag given with no
            // value.
            var options = CommandLineParser.Parse<Options>( new[] { "/S:fast", "-TARGET:c:/out", "/debug" } );

            Assert.Empty( options.Errors );
            Assert.Equal( Speed.Fast, options.Speed );
            Assert.Equal( "c:/out", options.Target );
            Assert.True( options.Debug );
            Assert.False( options.Help );
            Assert.Equal( 3, options.Number );

            options = CommandLineParser.Parse<Options>( new[] { "/count:7", "/speed:slow", "/?" } );
            Assert.Empty( options.Errors );
            Assert.Equal( 7, options.Number );
            Assert.True( options.Help );
            // The indexer returns the same option object for either alias, whatever its case.
            Assert.Same( options[ "N" ], options[ "count" ] );
        }

        [Fact]
        public void ErrorsAreCollectedInTheOrderTheyAreMet()
        {
            // Each bad argument adds its own message and parsing goes on; the required Speed,
            // never validly set, is reported last, after every argument has been read.
            var options = CommandLineParser.Parse<Options>( new[] { "loose", "/x:1", "/n:many", "/s:Medium" } );

            Assert.True( options.HasErrors );
            Assert.Equal( new[]
                {
                    "The argument 'loose' is not an option.",
                    "Unknown option 'x'.",
                    "The input string 'many' was not in a correct format.",
                    "Cannot parse the value 'Medium' to a 'Speed' enum.",
                    "The required option 'Speed' was not set."
                }, options.Errors );
        }
    }
}
