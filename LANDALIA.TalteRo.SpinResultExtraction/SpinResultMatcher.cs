/*
 * Pairs a regex with the names of its capture groups. On a matching line it copies each group's
 * text into SpinResults under the name's ToPascalCase form, the same key ExtractResults seeds.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LANDALIA.TalteRo.SpinResultExtraction {
    public class SpinResultMatcher {
        public SpinResultMatcher(Regex regex, params string[] groupNames) {
            Regex = regex;
            GroupNames = new List<string>(groupNames);
        }

        public Regex Regex { get; private set; }
        public List<string> GroupNames { get; private set; }

        public void Match(string line, SpinResults results) {
            Match match = Regex.Match(line);
            if (match.Success) {
                foreach (string groupName in GroupNames) {
                    // The indexer overwrites any value already there; a line that doesn't match
                    // leaves results untouched.
                    results.Results[groupName.ToPascalCase()] = match.Groups[groupName].Value;
                }
            }
        }
    }
}
