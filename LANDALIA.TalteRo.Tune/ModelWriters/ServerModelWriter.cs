/*
 * Generates the Promela Server proctype, which owns the exporting endpoint, and writes it through
 * the base class. The layout mirrors the client writer: a header, a start block that sets
 * m_serverIsRunning and jumps to the initial state's label, one labelled block per state, an
 * optional done label, and an exit label that clears the flag. Indentation is a local counter that
 * the two lambdas move by 4.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace LANDALIA.TalteRo.Tune.ModelWriters
{
    public class ServerModelWriter : PromelaModelWriter
    {
        public ServerModelWriter(Contract contract, DirectoryInfo outputDir)
            : base(contract, outputDir, "server") { }

        public override void Write()
        {
            int indent = 0;

            System.Action serverIndent = () => indent += 4;
            System.Action serverOutdent = () => indent -= 4;

            var sb = new StringBuilder();
            sb.AppendLine("/*****************************************************************");
            serverIndent();
            sb.AppendLine("Server".Indent(indent)).AppendLine();
            sb.AppendLine("Owns the exporting endpoint of the Contract.".Indent(indent));
            serverOutdent();
            sb.AppendLine("*****************************************************************/");

            sb.AppendLine("proctype Server( Endpoint exp )");
            sb.AppendLine("{");
            
            serverIndent();
            sb.AppendLine("m_serverIsRunning = true;".Indent(indent));
            // If any initial sequence starts with an Out message, the server first blocks on
            // m_clientIsRunning, because a bare Promela expression waits until it is true.
            bool canBeClient = this.contract.InitialState.MessageSequences
                .Any(sequence => sequence.StartingMessage.Direction == MessageDirection.Out);

            if (canBeClient)
            {
                sb.AppendLine("m_clientIsRunning ->".Indent(indent));
            }

            sb.AppendLine("goto {0};"
                .ApplyFormat(contract.InitialState.Label).Indent(indent));
            sb.AppendLine();
            serverOutdent();

            // Each state block raises the indent after its label and lowers it in both the
            // end-state and the normal branch, keeping labels at indent 0.
            foreach (State state in this.contract.States.Values)
            {
                sb.AppendLine("{0}:".ApplyFormat(state.Label).Indent(indent));
                sb.AppendLine();

                serverIndent();
                sb.AppendLine("printf( \"[Server] State = ".Indent(indent) + state.Name + "\\n\" );");
                if (state.IsContractEndState)
                {
                    sb.AppendLine("goto __EXIT__;".Indent(indent));
                    serverOutdent();
                }
                else
                {
                    // Several sequences become an if ... fi choice with one indented ::
                    // alternative each; a single sequence is emitted without a choice. For
                    // example, two sequences give if, two :: lines and fi;.
                    if (state.MessageSequences.Count > 1)
                    {
                        sb.AppendLine("if".Indent(indent));
                    }

                    foreach (MessageSequence sequence in state.MessageSequences)
                    {
                        if (state.MessageSequences.Count > 1)
                        {
                            sb.Append(":: ".Indent(indent));
                            serverIndent();
                        }
                        else
                        {
                            sb.Append(string.Empty.Indent(indent));
                        }
                        // Sequences are generated for MessageDirection.Out, the mirror of the
                        // client's In, and the last argument reports whether a choice wraps them.
                        sb.AppendLine(sequence.GeneratePromelaImplementation(MessageDirection.Out, indent, state.MessageSequences.Count > 1));

                        if (state.MessageSequences.Count > 1)
                        {
                            serverOutdent();
                        }
                    }

                    if (state.MessageSequences.Count > 1)
                    {
                        sb.AppendLine("fi;".Indent(indent));
                    }
                    serverOutdent();
                    sb.AppendLine();
                }
            }

            // Create __DUMMY__ state for contracts with implicit end states
            if (!contract.HasExplicitFinalState)
            {
                // Emitted only without an explicit final state; it falls through to __EXIT__.
                sb.AppendLine("{0}:".ApplyFormat(State.DoneState.Label).Indent(indent))
                  .AppendLine();
            }

            // Reached by every end-state block's goto, and this is where the server's running flag
            // is reset.
            sb.AppendLine("__EXIT__:");
            sb.AppendLine("m_serverIsRunning = false;");
            sb.AppendLine("}".Indent(indent));

            this.Write(sb.ToString());
        }
    }
}
