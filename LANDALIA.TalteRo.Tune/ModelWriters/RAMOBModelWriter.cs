/*
 * Writes a contract as a .ramob text file. The initial state's name goes on the first line, then
 * one line per transition in list order, naming the sending and receiving peers.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace LANDALIA.TalteRo.Tune.ModelWriters
{
    internal class RAMOBModelWriter : ModelWriter
    {
        public RAMOBModelWriter(Contract contract, DirectoryInfo outputDir)
            : base(contract, outputDir)
        {
        }

        private const string TransitionLineFormat = "{0} {1} {2} {3} {4}";
        private const string ClientPeerName = "C";
        private const string ServerPeerName = "S";

        private static void WriteTransition(Transition transition, StringBuilder output)
        {
            // Outbound transitions go from server S to client C, all others the reverse; e.g. an
            // outbound Hello from Start to Ready becomes Start S Hello C Ready.
            output.AppendLine(TransitionLineFormat.ApplyFormat(
                    transition.FromState.Name,      // from state name
                    (transition.IsOutbound ? ServerPeerName : ClientPeerName),  // from state peer name
                    transition.Message.Name,        // message name
                    (transition.IsOutbound ? ClientPeerName : ServerPeerName),  // to state peer name
                    transition.ToState.Name         // to state name
            ));
        }


        public override void Write()
        {
            StringBuilder output = new StringBuilder();

            output.AppendLine(contract.InitialState.Name);

            for( int transIndex = 0; transIndex < contract.Transitions.Count; transIndex++ )
            {
                WriteTransition(contract.Transitions[transIndex], output);
            }

            // Trim drops the final line break, so the file ends on the last transition line.
            this.Write(output.ToString().Trim());
        }

        protected override string GenerateFileName()
        {
            return contract.Name + ".ramob";
        }
    }
}
