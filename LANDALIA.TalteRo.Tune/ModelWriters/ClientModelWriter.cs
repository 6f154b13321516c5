/*
 * Generates the Promela Client proctype, which holds the importing endpoint, and passes the
 * finished text to the base class Write. It emits a header comment, then a start block that sets
 * m_clientIsRunning and jumps to the initial state's label, then one labelled block per contract
 * state, then the exit label. Indentation lives in a local counter that the two lambdas move by 4,
 * and every block restores it to where it started.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace LANDALIA.TalteRo.Tune.ModelWriters
{
    public class ClientModelWriter : PromelaModelWriter
    {
        public ClientModelWriter(Contract contract, DirectoryInfo outputDir)
            : base(contract, outputDir, "client") { }

        public override void Write()
        {
            int indent = 0;

            System.Action clientIndent = () => indent += 4;
            System.Action clientOutdent = () => indent -= 4;

            var sb = new StringBuilder();
            sb.AppendLine("/*****************************************************************");
            clientIndent();
            sb.AppendLine("Client".Indent(indent)).AppendLine();
            sb.AppendLine("Owns the importing endpoint of the Contract.".Indent(indent));
            clientOutdent();
            sb.AppendLine("*****************************************************************/");
            
            sb.AppendLine("proctype Client( Endpoint imp )");
            sb.AppendLine("{");

            clientIndent();
            sb.AppendLine("m_clientIsRunning = true;".Indent(indent));

            // If any starting message of the initial state has direction In, the client first
            // waits on m_serverIsRunning, because a bare Promela expression statement blocks until
            // it is true.
            bool canBeServer = this.contract.InitialState.MessageSequences
                .Any(sequence => sequence.StartingMessage.Direction == MessageDirection.In);

            if (canBeServer)
            {
                sb.AppendLine("m_serverIsRunning ->".Indent(indent));
            }

            sb.AppendLine("goto {0};"
                .ApplyFormat(contract.InitialState.Label).Indent(indent));
            sb.AppendLine();
            clientOutdent();

            // States are emitted in the order of contract.States.Values. Each block raises the
            // indent by 4 after its label and lowers it again in both branches, so the next label
            // is written back at indent 0.
            foreach (State state in this.contract.States.Values)
            {
                sb.AppendLine("{0}:".ApplyFormat(state.Label).Indent(indent));
                sb.AppendLine();

                clientIndent();
                sb.AppendLine("printf( \"[Client] State = ".Indent(indent) + state.Name + "\\n\" );");
                if (state.IsContractEndState)
                {
                    sb.AppendLine("goto __EXIT__;".Indent(indent));
                    clientOutdent();
                }
                else
                {
                    // With more than one sequence, the alternatives go into an if ... fi choice,
                    // each prefixed with :: and indented one more level; a single sequence is
                    // written bare. For example, three sequences give if, three :: lines and fi;.
                    if (state.MessageSequences.Count > 1)
                    {
                        sb.AppendLine("if".Indent(indent));
                    }
                    foreach (MessageSequence sequence in state.MessageSequences)
                    {
                        if (state.MessageSequences.Count > 1)
                        {
                            sb.Append(":: ".Indent(indent));
                            clientIndent();
                        }
                        else
                        {
                            sb.Append(string.Empty.Indent(indent));
                        }
                        // Sequences are generated for MessageDirection.In, and the last argument
                        // tells the sequence whether it sits inside a choice.
                        sb.AppendLine(sequence.GeneratePromelaImplementation(MessageDirection.In, indent, state.MessageSequences.Count > 1));

                        if (state.MessageSequences.Count > 1)
                        {
                            clientOutdent();
                        }
                    }
                    if (state.MessageSequences.Count > 1)
                    {
                        sb.AppendLine("fi;".Indent(indent));
                    }
                    clientOutdent();
                    sb.AppendLine();
                }
            }

            // Create __DUMMY__ state for contracts with implicit end states
            if (!contract.HasExplicitFinalState)
            {
                // The label is written at indent 0 and falls straight through to __EXIT__.
                sb.AppendLine("{0}:".ApplyFormat(State.DoneState.Label).Indent(indent))
                  .AppendLine();
            }

            // End-state blocks jump here and the optional done label falls through to it, so the
            // running flag is cleared at this point.
            sb.AppendLine("__EXIT__:");
            sb.AppendLine("m_clientIsRunning = false;");
            sb.AppendLine("}".Indent(indent));

            this.Write(sb.ToString());
        }
    }
}
