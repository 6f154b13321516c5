/*
 * Swaps the process's console writers for string buffers to capture what ConsoleManager writes.
 * The originals are restored in finally, so a failing step cannot leave later tests writing into
 * these buffers.
 */
using System;
using System.IO;
using Xunit;

namespace LANDALIA.TalteRo.Tests
{
    public class ConsoleManagerTests
    {
        [Fact]
        public void EachIndentLevelAddsItsSpacesBracesNeedNoArgumentsAndTheEmptyManagerWritesNoErrors()
        {
            var output = new StringWriter();
            var error = new StringWriter();
            TextWriter oldOutput = Console.Out;
            TextWriter oldError = Console.Error;
            Console.SetOut( output );
            Console.SetError( error );
            try
            {
                var console = new ConsoleManager();
                // Two indents give four spaces, so each level adds two.
                console.Indent();
                console.Indent();
                // The braces pass through as written because no format arguments follow the text.
                console.Write( "{x}" );
                console.WriteError( "e {0}", 1 );
                // The shared Empty manager must add nothing to standard error.
                ConsoleManager.Empty.WriteError( "hidden" );
            }
            finally
            {
                Console.SetOut( oldOutput );
                Console.SetError( oldError );
            }

            // Write adds no line end, while WriteError ends its line.
            Assert.Equal( "    {x}", output.ToString() );
            Assert.Equal( "    e 1" + Environment.NewLine, error.ToString() );
        }
    }
}
