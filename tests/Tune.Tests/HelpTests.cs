/*
 * Runs Tune with /? and with a target value it cannot parse. Help must list the options with their
 * value types and an enum's choices. A bad value must end with exit code 1, its message on
 * standard error and the help still on standard output.
 */
using LANDALIA.TalteRo.Tests;
using Xunit;

namespace LANDALIA.TalteRo.Tune.Tests
{
    public class HelpTests
    {
        [Fact]
        public void HelpListsTheOptionsAndABadValueShowsItsErrorWithTheHelp()
        {
            var help = new ProgramRunner().Tune( "/?" );
            Assert.Equal( 0, help.ExitCode );
            Assert.Contains( "/t:TranslationTarget :: The translation target. [Spin, Wsat, Dot, RAMOB]", help.Output );
            Assert.Contains( "/Check:path", help.Output );
            Assert.Contains( "/cs:ChannelSize", help.Output );

            var bad = new ProgramRunner().Tune( "/t:Foo" );
            Assert.Equal( 1, bad.ExitCode );
            Assert.Contains( "Cannot parse the value 'Foo' to a 'TranslationTarget' enum.", bad.Error );
            Assert.Contains( "/t:TranslationTarget", bad.Output );
        }
    }
}
