/*
 * Writes a contract as a .spec text made of one Topdown block: a Schema listing the peers and
 * messages, then an SProtocol with states, initial and final states and a numbered transition
 * relation. When the contract has no final state, Write first adds a dummy message and a
 * transition into DoneState, changing the contract object itself. The private macro helpers build
 * Promela-style #define lines from WSATName values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LANDALIA.TalteRo.Tune.ModelWriters
{
    public class SpecWriter : ModelWriter
    {
        /// <summary>
        /// Starts with a line break and opens the Topdown and Schema blocks, which the closing
        /// braces after the message list end.
        /// </summary>
        private const string header =
@"
Topdown{
  Schema{
    PeerList{ Client, Server },";

        public SpecWriter(Contract contract, DirectoryInfo outputDir)
            : base(contract, outputDir)
        {

        }

        #region ModelWriter Members

        public override void Write()
        {
            StringBuilder output = new StringBuilder();
            List<State> finalStates = contract.GetFinalStates();

            // Add a dummy message in case there is no final state
            if( 0 == finalStates.Count )
            {
                // The dummy takes the direction of the initial state's first starting message,
                // joins InMessages or OutMessages to match, and so appears in the message list
                // below; First throws if there is no sequence.
                Message msg = new Message("__DUMMY__", contract.InitialState.MessageSequences.First().StartingMessage.Direction.ToString());
                if( msg.Direction == MessageDirection.In )
                {
                    contract.InMessages.Add(msg.Name, msg);
                }
                else
                {
                    contract.OutMessages.Add(msg.Name, msg);
                }
                // This gives the protocol a path into DoneState, which is then listed as the only
                // final state.
                contract.Transitions.Add(new Transition(contract.InitialState, State.DoneState, msg));
            }

            output.AppendLine(header);
            output.AppendLine("    MessageList{ ".Indent(4));

            // In Messages
            for( int i = 0; i < contract.InMessages.Count; i++ )
            {
                output.Append(contract.InMessages.Values[i].WSATName.Indent(6))
                    .Append("{ Client -> Server : EmptyType");

                // The last in message closes without a comma only when no out messages follow;
                // e.g. in {A}, out {B, C} gives A and B with commas and C without.
                if( ( i == ( contract.InMessages.Count - 1 ) ) && ( 0 == contract.OutMessages.Count ) )
                {
                    output.AppendLine(" }");
                }
                else
                {
                    output.AppendLine(" },");
                }
            }

            // Out Messages
            for( int i = 0; i < contract.OutMessages.Count; i++ )
            {
                output.Append(contract.OutMessages.Values[i].WSATName.Indent(6))
                    .Append("{ Server -> Client : EmptyType");
                if( i == ( contract.OutMessages.Count - 1 ) )
                {
                    output.AppendLine(" }");
                }
                else
                {
                    output.AppendLine(" },");
                }
            }



            output.AppendLine("}".Indent(4));
            output.AppendLine("},".Indent(2));
            output.AppendLine();
            output.AppendLine("SProtocol{".Indent(2));

            output.Append("States{ ".Indent(4));

            // Add the States
            for( int i = 0; i < contract.States.Count; i++ )
            {
                State state = contract.States.Values[i];

                // Each state is followed by its implicit states, all joined by commas; e.g. S1
                // with implicit I1, then S2, gives S1, I1, S2.
                output.Append(state.WSATName);

                // Add implicit states
                for( int j = 0; j < state.ImplicitStates.Count; j++ )
                {
                    output.Append(", " + state.ImplicitStates[j].WSATName);
                }
                
                // append a comma
                if( i < contract.States.Count - 1 )
                {
                    output.Append(", ");
                }
            }


            // Add the Done State if necessary
            if( 0 == finalStates.Count )
            {
                // DoneState is appended through its ToString, not WSATName.
                output.Append(", ").Append(State.DoneState);
            }

            output.AppendLine(" },");

            output.Append("InitialState{ ".Indent(4)).Append(contract.InitialState.WSATName).AppendLine(" },");

            // Add the Final States
            output.Append("FinalStates{ ".Indent(4));
            // Without real final states DoneState stands alone as the final state; otherwise the
            // final states are comma-joined.
            if( 0 == finalStates.Count )
            {
                output.Append(State.DoneState);
            }
            else
            {
                for( int i = 0; i < finalStates.Count; i++ )
                {
                    // We have a final state, append it
                    output.Append(finalStates[i].WSATName);
                    if( i < finalStates.Count - 1 )
                    {
                        output.Append(", ");
                    }
                }
            }

            output.AppendLine(" }, ");

            output.AppendLine("TransitionRelation{ ".Indent(4));

            // Add Transitions
            int transitionCounter = 0;
            for( int i = 0; i < contract.Transitions.Count; i++ )
            {
                Transition transition = contract.Transitions[i];
                // Numbered from t0 in list order; e.g. Start to Ready on Hello gives t0{ Start ->
                // Ready : Hello, Guard{ true } }, with commas between entries but not after the
                // last.
                output.Append("t".Indent(6) + transitionCounter++ + "{ ").Append(transition.FromState.WSATName).Append(" -> ").Append(transition.ToState.WSATName).Append(" : ").Append(transition.Message.WSATName)
                    .Append(", Guard{ true } }");

                if( i == ( contract.Transitions.Count - 1 ) )
                {
                    output.AppendLine();
                }
                else
                {
                    output.AppendLine(",");
                }
            }
            output.AppendLine("}".Indent(4));

            output.AppendLine("}".Indent(2));

            output.AppendLine("}");


            Write(output.ToString());
        }

        protected override string GenerateFileName()
        {
            return contract.Name + ".spec";
        }

        #endregion


        /// <summary>
        /// Adds one alternative of a valid-message macro, testing LastExpMsg for out messages and
        /// LastImpMsg otherwise; it ends with ) when close is set, else with || and a line
        /// continuation.
        /// </summary>
        private void GenerateValidMessagePropertyMacro(StringBuilder output, Message message, bool close)
        {

            output.Append("".Indent(25)).Append("( ").Append(message.Direction == MessageDirection.Out ? "LastExpMsg" : "LastImpMsg").Append(" == ").Append(message.WSATName).Append(" ) ");
            if( close )
            {
                output.AppendLine(")");
            }
            else
            {
                output.AppendLine("|| \\");
            }
        }

        /// <summary>
        /// Defines the sent-message macro as a Promela poll of the Exp or Imp endpoint's Send
        /// channel for this message.
        /// </summary>
        private void GenerateSentMessagePropertyMacro(StringBuilder output, Message message)
        {
            output.Append("#define ").Append(message.SentProperty).Append(" ( channel.").Append(message.Direction == MessageDirection.Out ? "Exp" : "Imp").Append(".Send?[").Append(message.WSATName).Append("] )").AppendLine();
        }

        /// <summary>
        /// Defines the in-state macro as a comparison of ContractState with the state's WSATName.
        /// </summary>
        private void GenerateInStatePropertyMacro(StringBuilder output, State state)
        {
            output.Append("#define ").Append(state.InProperty).Append(" ( ContractState == ").Append(state.WSATName).Append(" )").AppendLine();
        }
    }
}
