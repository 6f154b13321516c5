/*
 * Holds one extraction's named values as strings and renders them as two tab-separated lines: a
 * header of keys and a row of values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANDALIA.TalteRo.SpinResultExtraction {
    public class SpinResults {
        public SpinResults() {
            Results = new Dictionary<string, string>();
        }

        public Dictionary<string, string> Results { get; private set; }

        public string GetHeader() {
            StringBuilder sb = new StringBuilder();

            // Keys and Values of one Dictionary enumerate in matching order, so header column j
            // names value j as long as the dictionary isn't changed between the two calls.
            List<string> list = Results.Keys.ToList();

            for (int j = 0; j < list.Count; j++) {
                if (j != 0) sb.Append('\t');
                sb.Append(list[j]);
            }
            return sb.ToString();
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();

            List<string> list = Results.Values.ToList();

            // An empty value still gets its separator, so the row keeps one cell per key.
            for (int j = 0; j < list.Count; j++) {
                if (j != 0) sb.Append('\t');
                sb.Append(list[j]);
            }
            return sb.ToString();
        }
    }
}
