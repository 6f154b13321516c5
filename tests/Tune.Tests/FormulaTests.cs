/*
 * Runs Tune with an LTL formula and an output name and expects two never claims. One keeps the
 * formula's own proposition names. The other, the WSAT claim, turns each proposition into a
 * comparison on the state or message variable.
 */
using LANDALIA.TalteRo.Tests;
using Xunit;

namespace LANDALIA.TalteRo.Tune.Tests
{
    public class FormulaTests
    {
        [Fact]
        public void AFormulaBecomesATuneClaimAndAWsatClaim()
        {
            var run = new ProgramRunner().Tune( "/f:[] (pIN_STATE_Start -> <> pSENT_OMSG_Key)", "/o:claim" );

            Assert.Equal( 0, run.ExitCode );
            Assert.Contains( "/* Tune Claim */", run.Output );
            Assert.Contains( "/* WSAT Claim */", run.Output );
            string tune = run.Read( "claim-never.tune.pml" );
            string wsat = run.Read( "claim-never.wsat.pml" );
            Assert.Contains( "never", tune );
            Assert.Contains( "pIN_STATE_Start", tune );
            Assert.Contains( "(state==Start)", wsat );
            Assert.Contains( "(msg==m_Key)", wsat );
            // In the WSAT claim the proposition name must be gone, with only its comparison left.
            Assert.DoesNotContain( "pSENT_OMSG_Key", wsat );
        }
    }
}
