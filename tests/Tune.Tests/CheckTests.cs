/*
 * Drives the /check option of Tune end to end through ProgramRunner. The first test checks a model
 * copied from the test data twice into the same table. The second feeds the verifier a model it
 * rejects, which must leave no table behind. Each runner works in a fresh temporary folder, so in
 * both tests the table starts out absent.
 */
using System.IO;
using System.Text.RegularExpressions;
using LANDALIA.TalteRo.Tests;
using Xunit;

namespace LANDALIA.TalteRo.Tune.Tests
{
    public class CheckTests
    {
        [Fact]
        public void EachCheckPrintsTheVerifiersFiguresAndAppendsThemToTheTable()
        {
            var run = new ProgramRunner().CopyData( ".", "models/Buffer.pml" );

            run.Tune( "/check:Buffer.pml", "/o:table.tsv" );
            Assert.Equal( 0, run.ExitCode );
            Assert.Contains( "Parsed Results", run.Output );
            Assert.Matches( new Regex( @"ErrorCount\s+\| 0\n" ), run.Output );
            Assert.Matches( new Regex( @"StoredStateCount\s+\| 25\n" ), run.Output );
            // The compile line must carry a memory limit that is a positive whole number with no
            // leading zero.
            Assert.Matches( new Regex( @"cl.exe -DWIN64 -DHASH64 -DMEMLIM=[1-9]\d* " ), run.Output );

            // The second check writes to the same table.tsv, so the three lines expected below are
            // one header and one row per check, and the second check's row is at index 2.
            run.Tune( "/check:Buffer.pml", "/o:table.tsv" );
            string[] table = File.ReadAllLines( Path.Combine( run.Folder, "table.tsv" ) );
            Assert.Equal( 3, table.Length );
            Assert.StartsWith( "ContractName\tPromelaSource\tTime\tStateVectorBytes", table[ 0 ] );
            Assert.EndsWith( "\tOutOfMemory\tProcessTime", table[ 0 ] );
            Assert.StartsWith( "Buffer\t", table[ 2 ] );
            // Field 6 of that row must be 25, the same as the StoredStateCount printed by the
            // first run.
            Assert.Equal( "25", table[ 2 ].Split( '\t' )[ 6 ] );
        }

        [Fact]
        public void AModelThatSpinCannotReadAbortsTheCheck()
        {
            var run = new ProgramRunner().CopyData( ".", "models/Broken.pml" ).Tune( "/check:Broken.pml", "/o:table.tsv" );

            Assert.Contains( "spin.exe Errors: (exit code=1)", run.Output );
            Assert.Contains( "Check aborted.", run.Output );
            Assert.DoesNotContain( "Parsed Results", run.Output );
            // An aborted check must not even create the table file.
            Assert.False( File.Exists( Path.Combine( run.Folder, "table.tsv" ) ) );
        }
    }
}
