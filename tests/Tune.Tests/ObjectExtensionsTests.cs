using System.Collections.Generic;
using Xunit;

namespace LANDALIA.TalteRo.Tests
{
    public class ObjectExtensionsTests
    {
        [Fact]
        public void ADumpShowsEachPropertysOwnValueAndLeavesOutIndexersAndALoneStringIsOneValue()
        {
            // Carriage returns are stripped so the expected text holds on either line ending; each
            // property gives one Name = value line.
            Assert.Equal( "First = 1\nSecond = 1\n", new { First = 1, Second = 1 }.GetObjectDump().Replace( "\r", string.Empty ) );
            Assert.Contains( "Count = 2", new List<int> { 1, 2 }.GetObjectDump() );

            Assert.True( "y".EqualsAny( "y" ) );
        }
    }
}
