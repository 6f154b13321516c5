/*
 * Tests SpinResultExtract in two ways: as a child process on saved verifier reports copied into a
 * fresh folder, and through SpinResultExtractor directly on lines held in memory. The process
 * tests read the tab-separated table back. They map each row to its header by column name, so they
 * do not depend on the order of the columns.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANDALIA.TalteRo.Tests;
using Xunit;

namespace LANDALIA.TalteRo.SpinResultExtraction.Tests
{
    public class SpinResultExtractTests
    {
        /// <summary>
        /// Pairs each header name with the value in the same column. The row must have exactly as
        /// many fields as the header, and a repeated header name would make ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> Row(string header, string row)
        {
            var names = header.Split( '\t' );
            var values = row.Split( '\t' );
            Assert.Equal( names.Length, values.Length );
            return names.Zip( values, (name, value) => new { name, value } ).ToDictionary( p => p.name, p => p.value );
        }

        [Fact]
        public void TwoReportsBecomeAHeaderAndTwoRowsOfTheirFigures()
        {
            var run = new ProgramRunner().CopyData( ".", "reports/Ring.main.txt", "reports/Buffer.queue.txt" );

            // Both runs append to one table.tsv, so it ends with a single header and one row per
            // report.
            run.Run( "SpinResultExtract.dll", null, "Ring.main.txt", "table.tsv" );
            Assert.Equal( 0, run.ExitCode );
            run.Run( "SpinResultExtract.dll", null, "Buffer.queue.txt", "table.tsv" );
            Assert.Equal( 0, run.ExitCode );
            // Output holds the printout of the second run only, since each Run replaces it.
            Assert.Matches( @"StoredStateCount\s+\| 151", run.Output );

            string[] table = File.ReadAllLines( Path.Combine( run.Folder, "table.tsv" ) );
            Assert.Equal( 3, table.Length );
            var first = Row( table[ 0 ], table[ 1 ] );
            var second = Row( table[ 0 ], table[ 2 ] );

            // The report's file name gives the row's names: Buffer.queue.txt yields ContractName
            // Buffer and PromelaSource queue.
            Assert.Equal( "Ring", first[ "ContractName" ] );
            Assert.Equal( "True", first[ "OutOfMemory" ] );
            Assert.Equal( "1534987", first[ "StoredStateCount" ] );

            Assert.Equal( "Buffer", second[ "ContractName" ] );
            Assert.Equal( "queue", second[ "PromelaSource" ] );
            Assert.Equal( "False", second[ "OutOfMemory" ] );
            Assert.Equal( "120", second[ "StateVectorBytes" ] );
            Assert.Equal( "175", second[ "Depth" ] );
            Assert.Equal( "0", second[ "ErrorCount" ] );
            Assert.Equal( "151", second[ "StoredStateCount" ] );
            Assert.Equal( "31", second[ "MatchedStateCount" ] );
            Assert.Equal( "182", second[ "TransitionCount" ] );
            Assert.Equal( "58", second[ "AtomicStepCount" ] );
            Assert.Equal( "2", second[ "HashConflictCount" ] );
            Assert.Equal( "0.268", second[ "ActualStateMemUsage" ] );
            Assert.Equal( "128.000", second[ "HashMemUsage" ] );
            Assert.Equal( "128.730", second[ "TotalMemUsage" ] );
            Assert.Equal( "0.02", second[ "ElapsedSec" ] );
            Assert.Equal( "7550", second[ "Rate" ] );
        }

        [Fact]
        public void AMissingReportIsAnErrorWithExitCodeOne()
        {
            // A report that does not exist ends the process with exit code 1 and its message on
            // standard error, and no table is created.
            var run = new ProgramRunner().Run( "SpinResultExtract.dll", null, "missing.txt", "table.tsv" );

            Assert.Equal( 1, run.ExitCode );
            Assert.Contains( "missing.txt does not exist.", run.Error );
            Assert.False( File.Exists( Path.Combine( run.Folder, "table.tsv" ) ) );
        }

        [Fact]
        public void TheLaterLineWinsBothMemoryFormsCountAndVisitedMayBeInEngineeringForm()
        {
            var extractor = new SpinResultExtractor( "Buffer.queue.txt" );

            // When a figure appears on two lines the later one is kept, so 12 wins over 10. The
            // visited count is copied as written, in engineering form. A figure that no line
            // supplies reads as the empty string.
            var results = extractor.ExtractResults( new[] { "      10 states, stored", "      12 states, stored", "(1.2e+06 visited)" } ).Results;
            Assert.Equal( "12", results[ "StoredStateCount" ] );
            Assert.Equal( "1.2e+06", results[ "VisitedStateCount" ] );
            Assert.Equal( string.Empty, results[ "TotalMemUsage" ] );

            // Either the memory usage line or the total actual memory usage line fills
            // TotalMemUsage.
            Assert.Equal( "5310.13", extractor.ExtractResults( new[] { "5310.13		memory usage (Mbyte)" } ).Results[ "TotalMemUsage" ] );
            Assert.Equal( "255.59", extractor.ExtractResults( new[] { "+- 255.59	total actual memory usage" } ).Results[ "TotalMemUsage" ] );

            // The out-of-memory line is matched with or without a space after the colon.
            Assert.Equal( "True", extractor.ExtractResults( new[] { "pan:out of memory" } ).Results[ "OutOfMemory" ] );
        }
    }
}
