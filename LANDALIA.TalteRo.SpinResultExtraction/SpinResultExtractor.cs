/*
 * Reads the text output of a Spin verification run and pulls its statistics out with one regular
 * expression per figure. It then appends them as one tab-separated row to an output file.
 * ExtractResults first seeds a SpinResults dictionary with fixed columns and an empty entry for
 * every named group in Matchers. It then passes each line through every matcher, so the column set
 * and order depend only on Matchers, not on which lines appear. The output file gets a header row
 * only when it is created, so later rows line up with that header only while Matchers is
 * unchanged.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace LANDALIA.TalteRo.SpinResultExtraction {
    public class SpinResultExtractor {
        /// <summary>
        /// ExplicitCapture stops unnamed groups such as (\.\d+)? from capturing, so only the named
        /// groups listed with each matcher exist. No pattern uses ^ or $, so Multiline changes
        /// nothing for these single lines.
        /// </summary>
        private const RegexOptions DefaultRegexOptions = RegexOptions.IgnoreCase
                | RegexOptions.Multiline
                | RegexOptions.ExplicitCapture
                | RegexOptions.Compiled;

        private const string SpinResultsBeginPattern = @"\(Spin Version (?<spinVersion>\d+\.\d+\.\d+)";

        // State-vector 64 byte, depth reached 5437598, errors: 0
        private const string StateVectorDepthErrorsPattern = @"State-vector (?<stateVectorBytes>\d+) byte, depth reached (?<depth>\d+), errors: (?<errorCount>\d+)";
        // 31550500 states, stored
        private const string StoredStatesPattern = @"(?<storedStateCount>\d+) states, stored";
        // (3139363 visited)
        private const string VisitedStatesPattern = @"\((?<visitedStateCount>\d+|\d+\.\d+e\+\d+) visited\)";
        // 31376218 states, matched
        private const string MatchedStatesPattern = @"(?<matchedStateCount>\d+) states, matched";
        // 72284069 transitions (= stored+matched)
        private const string TransitionsPattern = @"(?<transitionCount>\d+) transitions";
        // 197832694 atomic steps
        private const string AtomicStepsPattern = @"(?<atomicStepCount>\d+) atomic steps";
        // hash conflicts:     245020 (resolved)
        private const string HashConflictsPattern = @"hash conflicts:\s+(?<hashConflictCount>\d+)";
        // 5071.73		equivalent memory usage for states (stored*(State-vector + overhead))
        private const string EquivStateMemUsagePattern = @"(?<equivStateMemUsage>\d+\.\d+)\s+equivalent memory usage for states";
        // 5071.73		actual memory usage for states
        private const string ActualStateMemUsagePattern = @"(?<actualStateMemUsage>\d+\.\d+)\s+actual memory usage for states";
        // 128.00		memory used for hash table (-w27)
        private const string HashTableMemoryUsagePattern = @"(?<hashMemUsage>\d+\.\d+)\s+memory used for hash table";
        // 107.95		memory used for DFS stack (-m5439000)
        private const string DfsStackMemoryUsagePattern = @"(?<dfsStackMemUsage>\d+\.\d+)\s+memory used for DFS stack";
        // 5310.13		memory usage (Mbyte)
        private const string SimpleMemoryUsagePattern = @"(?<totalMemUsage>\d+\.\d+)\s+memory usage \(Mbyte\)";
        // +- 255.59	total actual memory usage
        private const string FullMemoryUsagePattern = @"\s+(?<totalMemUsage>\d+(\.\d+)?)\s+total actual memory usage";
        // pan: elapsed time 113 seconds
        private const string ElapsedTimePattern = @"pan: elapsed time (?<elapsedSec>\d+(\.\d+)?) seconds";
        // pan: rate    557134.96 states/second
        private const string RatePattern = @"pan: rate\s+(?<rate>\d+(\.\d+)?) states/second";
        // pan:out of memory
        private const string OutOfMemoryPattern = @"pan:\s*out of memory";

        private static readonly Regex SpinResultsBeginRegex =
                new Regex(SpinResultsBeginPattern, DefaultRegexOptions);

        /// <summary>
        /// Kept out of Matchers because it sets a flag rather than copying a captured group. \s*
        /// accepts both "pan:out of memory" and "pan: out of memory".
        /// </summary>
        private static readonly Regex OutOfMemoryRegex =
                new Regex(OutOfMemoryPattern, DefaultRegexOptions);

        // Fields
        public static readonly List<SpinResultMatcher> Matchers = new List<SpinResultMatcher> {
                new SpinResultMatcher(new Regex(StateVectorDepthErrorsPattern, DefaultRegexOptions),
                                      "stateVectorBytes", "depth", "errorCount"),
                new SpinResultMatcher(new Regex(StoredStatesPattern, DefaultRegexOptions),
                                      "storedStateCount"),
                new SpinResultMatcher(new Regex(VisitedStatesPattern, DefaultRegexOptions),
                                      "visitedStateCount"),
                new SpinResultMatcher(new Regex(MatchedStatesPattern, DefaultRegexOptions),
                                      "matchedStateCount"),
                new SpinResultMatcher(new Regex(TransitionsPattern, DefaultRegexOptions),
                                      "transitionCount"),
                new SpinResultMatcher(new Regex(AtomicStepsPattern, DefaultRegexOptions),
                                      "atomicStepCount"),
                new SpinResultMatcher(new Regex(HashConflictsPattern, DefaultRegexOptions),
                                      "hashConflictCount"),
                new SpinResultMatcher(new Regex(EquivStateMemUsagePattern, DefaultRegexOptions),
                                      "equivStateMemUsage"),
                new SpinResultMatcher(new Regex(ActualStateMemUsagePattern, DefaultRegexOptions),
                                      "actualStateMemUsage"),
                new SpinResultMatcher(new Regex(HashTableMemoryUsagePattern, DefaultRegexOptions),
                                      "hashMemUsage"),
                new SpinResultMatcher(new Regex(DfsStackMemoryUsagePattern, DefaultRegexOptions),
                                      "dfsStackMemUsage"),
                new SpinResultMatcher(new Regex(SimpleMemoryUsagePattern, DefaultRegexOptions),
                                      "totalMemUsage"),
                new SpinResultMatcher(new Regex(FullMemoryUsagePattern, DefaultRegexOptions),
                                      "totalMemUsage"),
                new SpinResultMatcher(new Regex(ElapsedTimePattern, DefaultRegexOptions),
                                      "elapsedSec"),
                new SpinResultMatcher(new Regex(RatePattern, DefaultRegexOptions),
                                      "rate")
        };

        /// <summary>
        /// Both files stay null when the contract-name constructor is used; GetLines then yields no
        /// lines.
        /// </summary>
        private readonly FileInfo inputFile;
        private readonly FileInfo outputFile;

        // Constructors
        public SpinResultExtractor(FileInfo inputFile, FileInfo outputFile) {
            Precondition.IsTrue(inputFile.Exists, "inputFile", inputFile.FullName + " does not exist.");
            this.inputFile = inputFile;
            this.outputFile = outputFile;
            // The input file's full path becomes ContractName and its creation time feeds the Time
            // column, so the row describes the file rather than the moment of extraction.
            ContractName = this.inputFile.FullName;
            CreationTime = this.inputFile.CreationTime;
        }

        // NOTE: this constructor is primarily for unit testing
        public SpinResultExtractor(string contractName) {
            // Without a file, the name is taken as given and Time is the moment this object is
            // built.
            ContractName = contractName;
            CreationTime = System.DateTime.Now;
        }

        public string ContractName { get; private set; }
        public System.DateTime CreationTime { get; private set; }

        // Methods: Public
        public SpinResults ExtractResults() {
            // Lines are read lazily inside ExtractResults(lines), so the input stream is open only
            // during that call. The row is written to the output file before the dump is printed.
            IEnumerable<string> lines = GetLines();
            SpinResults results = ExtractResults(lines);
            WriteResults(results);
            System.Console.WriteLine(results.GetObjectDump());
            return results;
        }

        public SpinResults ExtractResults(IEnumerable<string> lines) {
            SpinResults results = new SpinResults();

            // Example: "C:\runs\Foo.bar.out" gives "Foo.bar", so ContractName is "Foo" and
            // PromelaSource is "bar". "Foo.out" leaves PromelaSource empty, and "a.b.c.out" uses
            // only "a" and "b".
            string nameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(ContractName);

            string[] nameParts = nameWithoutExtension.Split('.');

            string contractName = nameParts[0];
            string promelaSource = (nameParts.Length > 1 ? nameParts[1] : string.Empty);

            results.Results.Add("ContractName", contractName);
            results.Results.Add("PromelaSource", promelaSource);
            // Short date and long time formats follow the current culture, so the same run can
            // print differently on another machine.
            results.Results.Add("Time", CreationTime.ToShortDateString() + " " + CreationTime.ToLongTimeString());

            // Initialize the collection using the field names from the matcher's regex.
            foreach (SpinResultMatcher matcher in Matchers) {
                // Both memory-usage patterns name totalMemUsage. The ContainsKey check stops
                // Dictionary.Add from throwing on the second one. Every key starts empty, so a
                // figure absent from the output gives an empty cell rather than a missing column.
                foreach (string groupName in matcher.GroupNames) {
                    if (!results.Results.ContainsKey(groupName.ToPascalCase())) {
                        results.Results.Add(groupName.ToPascalCase(), string.Empty);
                    }
                }
            }
            // Added after all matcher keys, so it is always the last column. Its value is stored
            // as text like every other value.
            results.Results.Add("OutOfMemory", false.ToString());

            foreach (string line in lines) {
                Debug.WriteLine(line);
                ProcessLine(results, line);
            }

            return results;
        }

        // Methods: Private
        private IEnumerable<string> GetLines() {
            // No input file means an empty sequence, so the result holds only the seeded defaults.
            if (inputFile == null) {
                return new List<string>();
            } else {
                return new FileLineCollection(inputFile);
            }
        }

        private static void ProcessLine(SpinResults results, string line) {
            // Every matcher sees every line, and a later match overwrites an earlier one, so the
            // last occurrence of a figure wins. TotalMemUsage ends up holding whichever of the two
            // memory-usage lines comes later.
            foreach (SpinResultMatcher matcher in Matchers) {
                matcher.Match(line, results);
            }

            // Once the flag reads "True", the regex is skipped for the remaining lines, and the
            // flag never goes back to "False".
            if (results.Results["OutOfMemory"] == false.ToString() && OutOfMemoryRegex.IsMatch(line)) {
                results.Results["OutOfMemory"] = true.ToString();
            }
        }

        private void WriteResults(SpinResults results) {
            FileMode mode;
            bool writeHeader = false;

            // An existing file gets only a new row, with no header, so the row matches that file's
            // header only if the file was written with the same columns.
            if (outputFile.Exists) {
                mode = FileMode.Append;
            } else {
                mode = FileMode.CreateNew;
                writeHeader = true;
            }

            // FileShare.Read lets others read the file during the write; the using block flushes
            // and closes the stream.
            using (StreamWriter writer = new StreamWriter(outputFile.Open(mode, FileAccess.Write, FileShare.Read))) {
                if (writeHeader) {
                    writer.WriteLine(results.GetHeader());
                }
                writer.WriteLine(results.ToString());
            }
        }
    }
}
