/*
 * Generates the Promela process Contract, which sits between the two endpoints of a channel and
 * checks each message against the contract's state machine. Write emits the process header, the
 * initial state assignment and a do loop. It then calls GenerateEndpointHandling once for outgoing
 * and once for incoming messages, so each direction becomes one guarded option of that loop. Each
 * option polls one endpoint, updates ContractState from the contract's transitions, counts state
 * changes and forwards the message to the other endpoint. The finished text goes to the base
 * Write, which saves it under the name PromelaModelWriter derives from "contract".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LANDALIA.TalteRo.Tune.ModelWriters
{
	public class ContractModelWriter : PromelaModelWriter
	{
		/// <summary>
		/// Opening of the generated proctype. Write supplies the body and the closing brace after
		/// it.
		/// </summary>
		private const string ContractModelBegin = @"/****************************************************************
    Contract
*****************************************************************/
proctype Contract( Channel c )
{";

		public ContractModelWriter( Contract contract, System.IO.DirectoryInfo outputDir )
			: base( contract, outputDir, "contract" )
		{
		}

		/// <summary>
		/// Builds a Promela printf that logs the state name. Every caller passes 0 and appends the
		/// statement on the same line, after an assignment.
		/// </summary>
		private string GetContractStateDebug( State currentState, int indentLevel )
		{
			return "printf( \"[Contact] State = ".Indent( indentLevel ) + currentState.Name + "\\n\" );";
		}

		public override void Write()
		{
			// Indentation of the generated Promela, in spaces. The indent and outdent lambdas step
			// it by 4.
			var indentLevel = 0;

			var indent = new Action( () => { indentLevel += 4; } );
			var outdent = new Action( () => { indentLevel -= 4; } );

			var output = new StringBuilder();

			output.AppendLine( ContractModelBegin );
			indent();

			// The contract starts in its initial state. lastState keeps the state from before each
			// message, so the hit counter only counts real changes.
			output.Append( "ContractState = ".Indent( indentLevel ) )
				.Append( contract.InitialState.PromelaName ).Append( "; " ).AppendLine( GetContractStateDebug( contract.InitialState, 0 ) )
				.AppendLine( "mtype lastState = ContractState;".Indent( indentLevel ) )
				;
			output.AppendLine();
			output.AppendLine( "do".Indent( indentLevel ) );
			output.AppendLine();
			// Out is emitted first, then In, and each call produces one "::" option of the do
			// loop. indentLevel is passed by value, so the helper's own indent steps do not change
			// it here.
			GenerateEndpointHandling( output, MessageDirection.Out, indentLevel );
			output.AppendLine();
			GenerateEndpointHandling( output, MessageDirection.In, indentLevel );
			outdent();
			output.AppendLine( "od;".Indent( indentLevel ) );
			output.AppendLine();
			// Target of the "goto closed" emitted when a closing message arrives after the other
			// endpoint has closed, which ends the loop.
			output.AppendLine( "closed:".Indent( indentLevel ) );
			indent();
			output.AppendLine( "skip;".Indent( indentLevel ) );
			outdent();
			output.AppendLine( "}".Indent( indentLevel ) );

			Write( output.ToString() );
		}

		/// <summary>
		/// Emits one do-loop option for one direction. Out reads from Exp and forwards to Imp, and
		/// In does the reverse; each direction picks its own closed states, closing message and
		/// message list. For example, with Out the variable is LastExpMsg, the guard is
		/// c.Exp.Send?&lt;LastExpMsg&gt;, and the message is finally sent on c.Imp.Recv.
		/// </summary>
		private void GenerateEndpointHandling( StringBuilder output, MessageDirection messageDirection, int il )
		{
			// These lambdas change only this method's copy of il.
			var indent = new Action( () => il += 4 );
			var outdent = new Action( () => il -= 4 );

			String sendingEndpoint, receivingEndpoint;

			State closedState, oppClosedState;
			Message closedMessage;

			SortedList<string, Message> messages;

			if( messageDirection == MessageDirection.Out )
			{
				sendingEndpoint = "Exp";
				receivingEndpoint = "Imp";

				closedState = State.ExpClosedState;
				oppClosedState = State.ImpClosedState;
				closedMessage = Message.ChannelClosedOutMessage;

				messages = contract.OutMessages;
			}
			else
			{
				sendingEndpoint = "Imp";
				receivingEndpoint = "Exp";

				closedState = State.ImpClosedState;
				oppClosedState = State.ExpClosedState;
				closedMessage = Message.ChannelClosedInMessage;

				messages = contract.InMessages;
			}

			// Name of the Promela variable that holds the message just read, e.g. "LastExpMsg" for
			// Out.
			var lastMsgName = "Last{0}Msg".ApplyFormat( sendingEndpoint );

			output.AppendLine( "/******************************************".Indent( il ) );

			indent();

			output.AppendLine( "Poll for a message on the {0} endpoint".ApplyFormat( sendingEndpoint ).Indent( il ) );

			outdent();

			output.AppendLine( "*******************************************/".Indent( il ) );

			// The angle brackets make this a Promela poll: it tests the head of the Send channel
			// without removing it, so the option can run only when a message is waiting. The next
			// statement then removes the message.
			output.AppendLine( ":: c.{0}.Send?<{1}> -> ".ApplyFormat( sendingEndpoint, lastMsgName ).Indent( il ) ).AppendLine();

			indent();
			output.AppendLine( "/* Retrieve the message */".Indent( il ) );
			output.AppendLine( "c.{0}.Send?{1} ->".ApplyFormat( sendingEndpoint, lastMsgName ).Indent( il ) );
			output.AppendLine( "atomic".Indent( il ) ).AppendLine( "{".Indent( il ) );

			indent();
			output.AppendLine( "/* For debugging... */".Indent( il ) );
			output.AppendLine( "LastMsg = {0};".ApplyFormat( lastMsgName ).Indent( il ) );
			output.AppendLine( "lastState = ContractState;".Indent( il ) );
			// This verbatim block carries its own fixed indentation instead of using il.
			output.AppendLine(@"
            /******************************************
                Process the message
            *******************************************/          

            /* Switch on the message that was received */
            if
              
            /* Process normally only if the other endpoint is still open */" );
			// First option: the opposite endpoint is still open, so each message is checked
			// against the state machine.
			output.Append( ":: ContractState != ".Indent( il ) ).Append( oppClosedState.PromelaName ).AppendLine( " ->" );

			indent();
			output.AppendLine( "if".Indent( il ) );

			// SortedList yields messages in key order, which keeps the generated model stable
			// between runs. Messages with no transitions get no case, so they fall to the final
			// else and set the error state.
			foreach( var msg in messages.Values )
			{
				if( msg.Transitions.Count == 0 )
					continue;

				output.AppendLine( ":: {0} == {1} ->".ApplyFormat( lastMsgName, msg.PromelaName ).Indent( il ) );

				indent();
				output.AppendLine( "if".Indent( il ) );

				// Each transition becomes an option that fires only when ContractState equals its
				// from-state. If none matches, the message is not allowed in the current state,
				// and the else below sets ChannelErrorState.
				foreach( var t in msg.Transitions )
				{
					GenerateStateTransition( il, output, t.FromState, t.ToState );
				}

				output.Append( ":: else -> ContractState = {0}".ApplyFormat( State.ChannelErrorState.PromelaName ).Indent( il ) )
					.Append( "; " ).AppendLine( GetContractStateDebug( State.ChannelErrorState, 0 ) );
				output.AppendLine( "fi;".Indent( il ) );

				outdent();
				output.AppendLine();
			}

			// The sender's own closing message moves the contract to that endpoint's closed state,
			// e.g. the Exp closed state for Out.
			output.AppendLine( "/* Handle the endpoint closing */".Indent( il ) );
			output.Append( ":: {0} == {1} -> ContractState = {2}; ".ApplyFormat( lastMsgName, closedMessage.PromelaName, closedState.PromelaName ).Indent( il ) );
			output.AppendLine( GetContractStateDebug( closedState, 0 ) );
			output.AppendLine();
			output.AppendLine( "/* Otherwise, to to error trap state */".Indent( il ) );
			output.Append( ":: else -> ContractState = {0}".ApplyFormat( State.ChannelErrorState.PromelaName ).Indent( il ) )
				.Append( "; " ).AppendLine( GetContractStateDebug( State.ChannelErrorState, 0 ) );
			output.AppendLine();
			output.AppendLine( "fi;".Indent( il ) );

			// Second option: the opposite endpoint is already closed, so only this endpoint's
			// closing message is accepted. It sets ChannelClosedState and leaves the loop through
			// the closed label, skipping the counting and forwarding below.
			outdent();
			output.AppendLine();
			output.AppendLine( "/* Handle the channel closing */".Indent( il ) );
			output.AppendLine( ":: else ->".Indent( il ) );
			indent();
			output.AppendLine( "if".Indent( il ) );
			output.Append( ":: {0} == ".ApplyFormat( lastMsgName ).Indent( il ) ).Append( closedMessage.PromelaName ).AppendLine( " ->" );
			indent();
			output.Append( "ContractState = ".Indent( il ) ).Append( State.ChannelClosedState.PromelaName ).Append( "; " ).AppendLine( GetContractStateDebug( State.ChannelClosedState, 0 ) );
			output.AppendLine( "goto closed".Indent( il ) );
			outdent();

			output.AppendLine();
			output.AppendLine( "/* No other messages are allowed if the endpoint is closed */".Indent( il ) );
			output.Append( ":: else -> ContractState = ".Indent( il ) ).Append( State.ChannelErrorState.PromelaName ).Append( "; " ).AppendLine( GetContractStateDebug( State.ChannelErrorState, 0 ) );
			output.AppendLine( "fi;".Indent( il ) );
			outdent();

			output.AppendLine( "fi;".Indent( il ) );

			/* Count the number of times each state is visited */
			output.AppendLine( "if".Indent( il ) );
			// The counter index is ContractState modulo STATE_COUNT. The counter is bumped only
			// when the message changed the state.
			output.AppendLine( ":: ( ContractState != lastState ) ->".Indent( il ) );
			indent();
			output.AppendLine( "StateHitCount[ ContractState % STATE_COUNT ]++".Indent( il ) );
			outdent();
			output.AppendLine( ":: else -> skip;".Indent( il ) );
			output.AppendLine( "fi;".Indent( il ) );

			output.AppendLine();
			// The message is forwarded to the receiving endpoint's Recv channel, unless that
			// endpoint is closed, in which case it is dropped.
			output.Append(
			@"            /******************************************
                Ship the message out on the {0} 
                endpoint
            *******************************************/
            if
            :: ContractState == ".ApplyFormat( receivingEndpoint )
			);
			output.Append( oppClosedState.PromelaName ).AppendLine( " -> skip" );
			output.AppendLine( ":: else -> c.{0}.Recv!{1}".ApplyFormat( receivingEndpoint, lastMsgName ).Indent( il ) );
			output.AppendLine( "fi;".Indent( il ) );
			outdent();
			output.AppendLine( "}".Indent( il ) ); // atomic
		}

		/// <summary>
		/// Writes one option, "( ContractState == From ) -&gt; ContractState = To", followed by the
		/// state log, all on a single line.
		/// </summary>
		private void GenerateStateTransition( int indentLevel, StringBuilder output, State fromState, State toState )
		{
			output.Append( ":: ".Indent( indentLevel ) );
			output.Append( "( ContractState == {0} ) -> ContractState = {1}".ApplyFormat( fromState.PromelaName, toState.PromelaName ) );
			output.Append( "; " ).Append( GetContractStateDebug( toState, 0 ) );

			output.AppendLine();
		}
	}
}
