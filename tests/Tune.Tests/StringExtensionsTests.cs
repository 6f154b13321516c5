using Xunit;

namespace LANDALIA.TalteRo.Tests
{
    public class StringExtensionsTests
    {
        [Fact]
        public void SplittingCountingAndCasingFollowTheirRules()
        {
            string leftover;
            // The cut moves back to the last space; a string that fits comes back whole.
            Assert.Equal( "hello ", "hello world".SplitAtLength( 8, out leftover ) );
            Assert.Equal( "world", leftover );
            // A cut just before a space keeps the whole word and drops that space.
            Assert.Equal( "hello", "hello world".SplitAtLength( 5, out leftover ) );
            Assert.Equal( "world", leftover );
            Assert.Equal( "short", "short".SplitAtLength( 10, out leftover ) );
            Assert.Equal( string.Empty, leftover );
            Assert.Equal( "a", "abcdef".SplitAtLength( 3, out leftover ) );
            Assert.Equal( "bcdef", leftover );

            // Overlapping matches count.
            Assert.Equal( 2, "aaa".CountSubstring( "aa" ) );
            Assert.Equal( 2, "state A: one { x } {".CountSubstring( "{" ) );
            Assert.Equal( 0, "none".CountSubstring( "{" ) );

            Assert.Equal( "StoredStateCount", "storedStateCount".ToPascalCase() );
            Assert.Equal( "X", "x".ToPascalCase() );
            Assert.Equal( string.Empty, string.Empty.ToPascalCase() );
        }
    }
}
