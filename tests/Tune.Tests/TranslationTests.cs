using LANDALIA.TalteRo.Tests;
using Xunit;

namespace LANDALIA.TalteRo.Tune.Tests
{
    public class TranslationTests
    {
        [Theory]
        [InlineData( "Spin", "#define pIN_STATE_Waiting__1 ( ContractState == STATE_Waiting__1 )",
            ".tune.pml", "-contract.pml", "-server.pml", "-client.pml" )]
        [InlineData( "Wsat", "InitialState{ Start },", ".spec" )]
        [InlineData( "Dot", "Waiting -> Unplugged [label=\"Bye!\"];", ".dot", ".pdf" )]
        [InlineData( "RAMOB", "Start\nStart S Success C Waiting\nWaiting C GetKey S Waiting__1\n" +
            "Waiting__1 C Key S Waiting\nWaiting__1 C NoKey S Waiting\nWaiting C Bye S Unplugged", ".ramob" )]
        public void EachTargetWritesTheModelsOfTheContractAndOfTheOneDerivedFromIt(string target, string modelText, params string[] endings)
        {
            var run = new ProgramRunner()
                .CopyData( "in", "KeyboardContract.sg", "ExtendedKeyboardContract.sg" )
                .Tune( "/t:" + target, "/i:in", "/o:out" );
            string dir = "out/" + target + "/";

            Assert.Equal( 0, run.ExitCode );
            foreach (var contract in new[] { "KeyboardContract", "ExtendedKeyboardContract" })
            {
                foreach (var ending in endings)
                {
                    Assert.True( run.Exists( dir + contract + ending ), contract + ending );
                }
                Assert.Contains( modelText, run.Read( dir + contract + endings[ 0 ] ) );
                Assert.True( run.Exists( dir + contract + ".sg" ) );
                Assert.True( run.Exists( dir + target + "Output/" + contract + ".out" ) );
            }
            Assert.Contains( "echo Processing ExtendedKeyboardContract...", run.Read( dir + "ProcessFiles.bat" ) );
            Assert.Contains( "Total Contracts : 2", run.Output );
            Assert.Contains( "Total States    : 8", run.Output );
        }
    }
}
