using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LANDALIA.TalteRo.Tune.ModelWriters
{
    public class MainModelWriter : PromelaModelWriter
    {
        private const string SectionTypedefsBegin = 
@"/****************************************************************
    Typedefs
*****************************************************************/
typedef Endpoint
{
";

        private const string SectionTypedefsEnd =
@"}

typedef Channel
{
    Endpoint Imp;
    Endpoint Exp;
}";

        private const string SectionGlobalVars = 
@"/****************************************************************
    Global Variables
*****************************************************************/";

        private const string SectionMacros = 
@"/****************************************************************
    Macros
*****************************************************************/";

        private const string SectionInclude =
@"/****************************************************************
    Include the models
*****************************************************************/

/* The Contract model */
#include ""{0}-contract.pml""

/* The Server model */
#include ""{0}-server.pml""

/* The Client model */
#include ""{0}-client.pml""";

        private const string SectionInit =
@"/****************************************************************
    init
*****************************************************************/
init
{    
    /* Reference the global timeout var. This should pass (unless 
       something is seriosly wrong), but it is required in order 
       for the timeout condition in the never claim to work 
       correctly */
    !timeout -> skip;
        
    /* Start the Contract process */
    run Contract( channel );
    
    /* Start the Server process */
    run Server( channel.Exp );

    /* Start the Client process */
    run Client( channel.Imp );
}";

        private const string SectionNeverClaim =
@"/****************************************************************
    Never Claim
*****************************************************************/";

        public MainModelWriter(Contract contract, DirectoryInfo outputDir)
            : base(contract, outputDir, "main")
        {
        }

        #region ModelWriter Members

        public override void Write()
        {
            StringBuilder output = new StringBuilder();
            List<State> finalStates = contract.GetFinalStates();

            //
            // Generate the macros 
            //

            output.AppendLine(SectionMacros);

            output.AppendLine("#define STATE_COUNT {0}".ApplyFormat(contract.StateCount)).AppendLine();

            //
            // Generate the 'sentMessage' macros
            //
            output.AppendLine("/* Sent Message Property Macros */");

            // for each OutMessage
            foreach (Message message in contract.OutMessages.Values)
            {
                GenerateSentMessagePropertyMacro(output, message);
            }

            // for the ChannelClosedOutMessage
            GenerateSentMessagePropertyMacro(output, Message.ChannelClosedOutMessage);

            // for each InMessage
            foreach (Message message in contract.InMessages.Values)
            {
                GenerateSentMessagePropertyMacro(output, message);
            }

            // for the ChannelClosedInMessage
            GenerateSentMessagePropertyMacro(output, Message.ChannelClosedInMessage);

            output.AppendLine();

            //
            // Generate the 'LastMsg' macros
            //
            output.AppendLine("/* Last Message Property Macros */");

            // for each OutMessage
            foreach (Message message in contract.OutMessages.Values)
            {
                output.AppendLine("#define pLASTMSG_" + message.Name + " ( LastMsg == " + message.PromelaName + " )");
            }

            // for each InMessage
            foreach (Message message in contract.InMessages.Values)
            {
                output.AppendLine("#define pLASTMSG_" + message.Name + " ( LastMsg == " + message.PromelaName + " )");
            }

            output.AppendLine();

            //
            // Generate the contract state macros
            // 
            output.AppendLine("/* In State Property Macros */");

            // for each State
            foreach (State state in contract.States.Values)
            {
                GenerateInStatePropertyMacro(output, state);

                foreach (State implicitState in state.ImplicitStates)
                {
                    GenerateInStatePropertyMacro(output, implicitState);
                }
            }

            if (finalStates.Count == 0)
            {
                GenerateInStatePropertyMacro(output, State.DoneState);
            }

            GenerateInStatePropertyMacro(output, State.ExpClosedState);
            GenerateInStatePropertyMacro(output, State.ImpClosedState);
            GenerateInStatePropertyMacro(output, State.ChannelClosedState);
            GenerateInStatePropertyMacro(output, State.ChannelErrorState);

            output.AppendLine();

            //
            // Generate the 'is valid message for state' macros
            // 
            output.AppendLine("/* Valid Message Property Macros */");

            // for each OutMessage
            output.AppendLine("#define pVALID_EXP_MSG ( ( LastExpMsg == 0 ) || \\");
            foreach (Message message in contract.OutMessages.Values)
            {
                GenerateValidMessagePropertyMacro(output, message, false);
            }

            // for the ChannelClosedOutMessage
            GenerateValidMessagePropertyMacro(output, Message.ChannelClosedOutMessage, true);

            output.AppendLine();

            // for each InMessage
            output.AppendLine("#define pVALID_IMP_MSG ( ( LastImpMsg == 0 ) || \\");
            foreach (Message message in contract.InMessages.Values)
            {
                GenerateValidMessagePropertyMacro(output, message, false);
            }

            // for the ChannelClosedInMessage
            GenerateValidMessagePropertyMacro(output, Message.ChannelClosedInMessage, true);

            output.AppendLine();

            //
            // Generate the 'is endpoint empty' macros
            //
            output.AppendLine("/* Endpoint Empty Property Macros */");

            // for the ExpEmpty
            output.Append("#define pEXP_EMPTY ( !( ");
            foreach (Message message in contract.OutMessages.Values)
            {
                output.Append(message.SentProperty).AppendLine(" || \\").Append("".Indent(1));
            }

            output.Append(Message.ChannelClosedOutMessage.SentProperty);
            output.AppendLine(" ) )");

            output.AppendLine();

            // for the ImpEmpty
            output.Append("#define pIMP_EMPTY ( !( ");
            foreach (Message message in contract.InMessages.Values)
            {
                output.Append(message.SentProperty).AppendLine(" || \\").Append("".Indent(1));
            }

            output.Append(Message.ChannelClosedInMessage.SentProperty);
            output.AppendLine(" ) )");

            output.AppendLine();

            //
            // Generate the Typedefs
            //

            output.AppendLine(SectionTypedefsBegin);

            output.AppendLine("chan Send = [".Indent(4) + Program.ChannelSize + "] of { mtype };");
            output.AppendLine("chan Recv = [".Indent(4) + Program.ChannelSize + "] of { mtype };");

            output.AppendLine(SectionTypedefsEnd);
            output.AppendLine().AppendLine();

            //
            // Generate the global variables
            //

            output.AppendLine(SectionGlobalVars);

            output.AppendLine();

            // for each out message
            //  use the promela keyword
            output.AppendLine("/* The out message types */");
            output.Append("mtype = { ");
            if (contract.OutMessages.Count > 0)
            {
                output.Append(contract.OutMessages.Values[0].PromelaName).AppendLine(",");

                for (int i = 1; i < contract.OutMessages.Count; i++)
                {
                    output.Append(contract.OutMessages.Values[i].PromelaName.Indent(10)).AppendLine(",");
                }

                output.Append("".Indent(10));
            }
            output.Append(Message.ChannelClosedOutMessage.PromelaName).AppendLine(" };");

            output.AppendLine();

            // for each in message
            //  use the promela keyword
            output.AppendLine("/* The in message types */");
            output.Append("mtype = { ");
            if (contract.InMessages.Count > 0)
            {
                output.Append(contract.InMessages.Values[0].PromelaName).AppendLine(",");

                for (int i = 1; i < contract.InMessages.Count; i++)
                {
                    output.Append(contract.InMessages.Values[i].PromelaName.Indent(10)).AppendLine(",");
                }

                output.Append("".Indent(10));
            }
            output.Append(Message.ChannelClosedInMessage.PromelaName).AppendLine(" };");

            output.AppendLine();

            // for each state
            //  use the promela keyword
            //  include any implicit states
            output.AppendLine("/* The valid contract states */");
            output.Append("mtype = { ");
            if (contract.States.Count > 0)
            {
                output.Append(contract.States.Values[0].PromelaName).AppendLine(",");

                // Add the first contracts implicit states
                foreach (State implicitState in contract.States.Values[0].ImplicitStates)
                {
                    output.Append(implicitState.PromelaName.Indent(10)).AppendLine(",");
                }

                for (int i = 1; i < contract.States.Count; i++)
                {
                    output.Append(contract.States.Values[i].PromelaName.Indent(10)).AppendLine(",");

                    // Add the contracts implicit states
                    foreach (State implicitState in contract.States.Values[i].ImplicitStates)
                    {
                        output.Append(implicitState.PromelaName.Indent(10)).AppendLine(",");
                    }
                }

                output.Append("".Indent(10));
            }
            if (finalStates.Count == 0)
            {
                output.Append(State.DoneState.PromelaName).AppendLine(",");
            }
            output.Append(State.ExpClosedState.PromelaName).AppendLine(",");
            output.Append(State.ImpClosedState.PromelaName.Indent(10)).AppendLine(",");
            output.Append(State.ChannelClosedState.PromelaName.Indent(10)).AppendLine(",");
            output.Append(State.ChannelErrorState.PromelaName.Indent(10)).AppendLine(" };");

            output.AppendLine();

            // Misc Vars
            output.AppendLine("/* Misc Global Vars */");
            output.AppendLine("mtype ContractState, LastImpMsg, LastExpMsg, LastMsg;");
            output.AppendLine("Channel channel;");

            output.AppendLine();

            output.AppendLine("int StateHitCount[ STATE_COUNT ];");

            output.AppendLine("bool m_clientIsRunning;");
            output.AppendLine("bool m_serverIsRunning;");

            output.AppendLine();

            //
            // Include the contract
            // 
            output.AppendLine(SectionInclude.ApplyFormat(contract.Name));

            output.AppendLine();

            //
            // Generate the init
            //

            output.AppendLine(SectionInit);

            output.AppendLine().AppendLine();


            //
            // Generate the never claim
            //
            output.AppendLine(SectionNeverClaim);

            output.AppendLine(
@"never 
{
T0_init:
    if
    /* Verify a message is never sent over the wrong endpoint */
    :: ( !pEXP_EMPTY && !pVALID_EXP_MSG ) -> goto accept_all
    :: ( !pIMP_EMPTY && !pVALID_IMP_MSG ) -> goto accept_all
    
    /* Verify a message is never sent over a closed endpoint */
    :: ( !pEXP_EMPTY && pIN_STATE__ExpClosed )  -> goto accept_all    
    :: ( !pIMP_EMPTY && pIN_STATE__ImpClosed )  -> goto accept_all
    
    
    /* Verify there are no deadlocks */
    :: ( timeout && m_clientIsRunning && m_serverIsRunning && !( pIN_STATE__ChannelClosed && pEXP_EMPTY && pIMP_EMPTY ) ) -> goto accept_all

    /* Verify there are no channel errors */
    :: pIN_STATE__ChannelError -> goto accept_all
    
    :: (1) -> goto T0_init
    fi;
accept_all:
        skip
}");

            Write(output.ToString());

            // Generate the contract
            ContractModelWriter writer = new ContractModelWriter(contract, outputDir);
            writer.Write();

            // Generate the server
            ServerModelWriter servWriter = new ServerModelWriter(contract, outputDir);
            servWriter.Write();

            // Generate the client
            ClientModelWriter clientWriter = new ClientModelWriter(contract, outputDir);
            clientWriter.Write();
        }

        #endregion

        private void GenerateValidMessagePropertyMacro(StringBuilder output, Message message, bool close)
        {
            output.Append("".Indent(1)).Append("( ").Append(message.Direction == MessageDirection.Out ? "LastExpMsg" : "LastImpMsg").Append(" == ").Append(message.PromelaName).Append(" ) ");
            if (close)
            {
                output.AppendLine(")");
            }
            else
            {
                output.AppendLine("|| \\");
            }
        }

        private void GenerateSentMessagePropertyMacro(StringBuilder output, Message message)
        {
            output.Append("#define ").Append(message.SentProperty).Append(" ( channel.").Append(message.Direction == MessageDirection.Out ? "Exp" : "Imp").Append(".Send?[").Append(message.PromelaName).Append("] )").AppendLine();
        }

        private void GenerateInStatePropertyMacro(StringBuilder output, State state)
        {
            output.Append("#define ").Append(state.InProperty).Append(" ( ContractState == ").Append(state.PromelaName).Append(" )").AppendLine();
        }
    }
}
