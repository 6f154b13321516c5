/*
 * Runs the RAMOB translation of Tune over input folders that hold faulty contracts. A file with an
 * error must be copied, with its messages, into an Errors folder. A contract whose base is missing
 * must be reported and skipped, while the others are still translated. Answering no to the prompt
 * about deleting earlier output must leave that output unchanged.
 */
using System.IO;
using LANDALIA.TalteRo.Tests;
using Xunit;

namespace LANDALIA.TalteRo.Tune.Tests
{
    public class TranslationErrorTests
    {
        [Fact]
        public void FaultyFilesAndOrphansAreSetAsideWhileTheOthersAreTranslated()
        {
            var run = new ProgramRunner()
                .CopyData( "in", "contracts/KeyboardContract.sg", "faulty/TwiceContract.sg", "faulty/OrphanContract.sg" )
                .Tune( "/t:RAMOB", "/i:in", "/o:out" );

            Assert.Equal( 0, run.ExitCode );
            Assert.True( run.Exists( "out/RAMOB/KeyboardContract.ramob" ) );
            // The faulty source is kept beside a .errors file holding the parser's message, and no
            // model is written for it.
            Assert.True( run.Exists( "out/RAMOB/Errors/TwiceContract.sg" ) );
            Assert.Contains( "A 'Start' state has already been defined.", run.Read( "out/RAMOB/Errors/TwiceContract.errors" ) );
            Assert.False( run.Exists( "out/RAMOB/TwiceContract.ramob" ) );

            // The orphan's missing base and the orphan itself are named on standard error; it is
            // neither processed, translated nor copied.
            Assert.Contains( "Base Contract: MissingContract", run.Error );
            Assert.Contains( "Child Contract: OrphanContract", run.Error );
            Assert.False( run.Exists( "out/RAMOB/OrphanContract.ramob" ) );
            Assert.False( run.Exists( "out/RAMOB/OrphanContract.sg" ) );
            Assert.DoesNotContain( "Processing OrphanContract", run.Output );
        }

        [Fact]
        public void DecliningToDeleteEarlierOutputLeavesItAsItWas()
        {
            var run = new ProgramRunner()
                .CopyData( "in", "contracts/KeyboardContract.sg" )
                .Tune( "/t:RAMOB", "/i:in", "/o:out" );
            // Marker text in the first run's output shows whether the second run deletes it.
            File.WriteAllText( Path.Combine( run.Folder, "out/RAMOB/KeyboardContract.ramob" ), "kept" );

            // The second run reuses the same folder and answers n to the prompt through standard
            // input. It still exits with 0 but stops before printing any totals.
            run.Run( "Tune.dll", "n\n", "/t:RAMOB", "/i:in", "/o:out" );

            Assert.Equal( 0, run.ExitCode );
            Assert.Contains( "already exists. Ok to delete?", run.Output );
            Assert.Equal( "kept", run.Read( "out/RAMOB/KeyboardContract.ramob" ) );
            Assert.DoesNotContain( "Total Contracts", run.Output );
        }
    }
}
