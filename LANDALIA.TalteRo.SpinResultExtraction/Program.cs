using System;
using System.IO;

namespace LANDALIA.TalteRo.SpinResultExtraction {
    /// <summary>
    /// Reads a saved Spin verifier report, appends its figures as a row to a tab-separated table
    /// and prints them.
    /// </summary>
    class Program {
        private static int Main(string[] args) {
            ConsoleManager console = new ConsoleManager();
            if (args.Length != 2) {
                console.WriteError("Usage: SpinResultExtract <report> <table.tsv>");
                return 1;
            }

            try {
                new SpinResultExtractor(new FileInfo(args[0]), new FileInfo(args[1])).ExtractResults();
                return 0;
            } catch (Exception ex) {
                console.WriteError(ex.ToString());
                return 1;
            }
        }
    }
}
