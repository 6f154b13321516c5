/*
 * Translates sample contracts with Tune into each target. For a base contract and the contract
 * derived from it, it checks the files written and, where the target runs a checker, that
 * checker's output. Output for target T goes to out/T/, and each contract's processing output to
 * out/T/TOutput/.
 */
using System.Text.RegularExpressions;
using LANDALIA.TalteRo.Tests;
using Xunit;

namespace LANDALIA.TalteRo.Tune.Tests
{
    public class TranslationTests
    {
        /// <summary>
        /// Translates the sample contract and the one derived from it. The first file named by
        /// files ({0} stands for the contract) must hold modelText; with a report, the checker
        /// chain must have run through to the verifier's report.
        /// </summary>
        [Theory]
        [InlineData( "Spin", "#define pIN_STATE_Waiting__1 ( ContractState == STATE_Waiting__1 )", "errors: 0",
            "{0}.tune.pml", "{0}-contract.pml", "{0}-server.pml", "{0}-client.pml" )]
        [InlineData( "Wsat", "InitialState{ Start },", "errors: 0", "{0}.spec", "WsatOutput/{0}.wsat.pml" )]
        [InlineData( "Dot", "Waiting -> Unplugged [label=\"Bye!\"];", null, "{0}.dot", "{0}.pdf" )]
        [InlineData( "RAMOB", "Start\nStart S Success C Waiting\nWaiting C GetKey S Waiting__1\n" +
            "Waiting__1 C Key S Waiting\nWaiting__1 C NoKey S Waiting\nWaiting C Bye S Unplugged", null, "{0}.ramob" )]
        public void EachTargetWritesTheModelsOfTheContractAndOfTheOneDerivedFromIt(string target, string modelText, string report, params string[] files)
        {
            // Both contracts go into one input folder, so the derived contract's base is present
            // in the same run.
            var run = new ProgramRunner()
                .CopyData( "in", "contracts/KeyboardContract.sg", "contracts/ExtendedKeyboardContract.sg" )
                .Tune( "/t:" + target, "/i:in", "/o:out" );
            // For Wsat, dir is out/Wsat/, and the expected files for the base contract are
            // out/Wsat/KeyboardContract.spec and out/Wsat/WsatOutput/KeyboardContract.wsat.pml.
            string dir = "out/" + target + "/";

            Assert.Equal( 0, run.ExitCode );
            foreach (var contract in new[] { "KeyboardContract", "ExtendedKeyboardContract" })
            {
                foreach (var file in files)
                {
                    // The file name is the failure message, so a failing assert names the missing
                    // file.
                    Assert.True( run.Exists( dir + string.Format( file, contract ) ), string.Format( file, contract ) );
                }
                // Only the first listed file is searched for modelText, and the same text must
                // appear for both contracts.
                Assert.Contains( modelText, run.Read( dir + string.Format( files[ 0 ], contract ) ) );
                Assert.True( run.Exists( dir + contract + ".sg" ) );

                // For Spin this gives out/Spin/SpinOutput/KeyboardContract, to which .out and .err
                // are appended.
                string processing = dir + target + "Output/" + contract;
                Assert.True( run.Exists( processing + ".out" ) );
                // Dot and RAMOB pass null for report, so for them only the existence of the .out
                // file is checked.
                if (report != null)
                {
                    Assert.Contains( report, run.Read( processing + ".out" ) );
                    // An .err file is allowed; the test fails only if one exists and mentions
                    // Failed or Exception.
                    Assert.False( run.Exists( processing + ".err" ) && Regex.IsMatch( run.Read( processing + ".err" ), "Failed|Exception" ),
                        "a processing command failed" );
                }
            }
            // The batch file that drives the processing must hold a step for the derived contract.
            Assert.Contains( "echo Processing ExtendedKeyboardContract...", run.Read( dir + "ProcessFiles.bat" ) );
            Assert.Contains( "Total Contracts : 2", run.Output );
            // Eight states in total, counted over both contracts.
            Assert.Contains( "Total States    : 8", run.Output );
        }

        [Fact]
        public void OverridesChoicesWithSeveralStepsAndCommentsWithSlashesAreTranslatedAndChecked()
        {
            var run = new ProgramRunner()
                .CopyData( "in", "contracts/KeyboardContract.sg", "parsing/ResettableKeyboardContract.sg", "parsing/ChoiceContract.sg" )
                .Tune( "/t:Spin", "/i:in", "/o:out" );

            Assert.Equal( 0, run.ExitCode );
            // The base contract must not be set aside as faulty, even alongside contracts that
            // override its states.
            Assert.False( run.Exists( "out/Spin/Errors/KeyboardContract.sg" ) );
            // The overriding Start keeps its own Reset and gets the base's Success.
            string resettable = run.Read( "out/Spin/ResettableKeyboardContract-contract.pml" );
            Assert.Contains( ":: LastImpMsg == IMSG_Reset ->", resettable );
            Assert.Contains( ":: LastExpMsg == OMSG_Success ->", resettable );
            // The branch Key! -> Ack? gets an implicit state of its own, which the model declares.
            Assert.Contains( "STATE_Waiting__2", run.Read( "out/Spin/ChoiceContract-contract.pml" ) );
            // The verifier run on ChoiceContract must report no errors, which shows the declared
            // implicit state is accepted.
            Assert.Contains( "errors: 0", run.Read( "out/Spin/SpinOutput/ChoiceContract.out" ) );
        }
    }
}
