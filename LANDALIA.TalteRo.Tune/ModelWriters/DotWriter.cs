/*
 * Renders the contract's state machine as a Graphviz digraph saved as "<contract name>.dot". A
 * point node feeds the initial state, final states are drawn as double circles, and each
 * transition is one labelled edge. Transitions from the initial state are written first, then
 * those reached breadth-first from its targets. Transitions never reached come last, so each is
 * written exactly once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANDALIA.TalteRo.Tune.ModelWriters
{
	class DotWriter : ModelWriter
	{
		public DotWriter( Contract contract, System.IO.DirectoryInfo outputDir )
			: base( contract, outputDir )
		{
		}

		public override void Write()
		{
			var output = new StringBuilder();

			// Write out the header
			output.AppendLine( "digraph G{" );
			// The graph title is the contract name, followed by " : " and the base contract name
			// when one is set.
			output.Append( "label=\"" + contract.Name );
			if( !string.IsNullOrEmpty( contract.BaseContractName ) )
			{
				output.Append( " : " + contract.BaseContractName );
			}
			output.AppendLine( "\";" );
			output.AppendLine( "fontsize=20;" );

			// Describe the initial state
			output.AppendLine( "__StartPoint [shape=point, width=.5, height=.5];".Indent( 2 ) );

			// Begin deeper buildup
			var finalStates = contract.GetFinalStates();

			foreach( var finalState in finalStates )
			{
				output.AppendLine( string.Empty.Indent( 2 ) + finalState.Name + " [shape=doublecircle];" );
			}
			output.AppendLine();
			output.AppendLine( "__StartPoint -> ".Indent( 2 ) + contract.InitialState.Name + ";" );
			output.AppendLine();

			// Write out the transitions
			var processedTransitions = new HashSet<Transition>();
			var stateQueue = new List<State>();

			// Transitions out of the initial state are sorted by target name, so the first edges
			// come out in a fixed order. Their targets seed the queue.
			foreach( var transition in contract.Transitions.Where( t => t.FromState == contract.InitialState ).OrderBy( t => t.ToState.Name ) )
			{
				processedTransitions.Add( transition );
				WriteTransition( output, transition );

				if( !stateQueue.Contains( transition.ToState ) )
				{
					stateQueue.Add( transition.ToState );
				}
			}
			// Breadth-first walk from the states the initial state reaches, in FIFO order; the
			// processed set stops shared transitions from being written twice.
			while( stateQueue.Count > 0 )
			{
				var state = stateQueue[0];
				// All of the initial state's outgoing transitions were written above, so the
				// initial state is skipped if a transition leads back to it.
				if( state != contract.InitialState )
				{
					foreach( var t in contract.Transitions.Where( t => t.FromState == state && !processedTransitions.Contains( t ) ) )
					{
						processedTransitions.Add( t );
						WriteTransition( output, t );

						if( !stateQueue.Contains( t.ToState ) )
						{
							stateQueue.Add( t.ToState );
						}
					}
				}
				stateQueue.RemoveAt( 0 );
			}

			// Transitions from states not reachable from the initial state are appended last.
			foreach( var t in contract.Transitions.Where( t => !processedTransitions.Contains( t ) ) )
			{
				WriteTransition( output, t );
			}

			output.AppendLine( "}" );
			Write( output.ToString() );
		}

		private static void WriteTransition( StringBuilder output, Transition transition )
		{
			// The edge label is the message name followed by "?" for Out messages and "!" for In,
			// e.g. "Msg?".
			output.Append( transition.FromState.Name.Indent( 2 ) ).Append( " -> " ).Append( transition.ToState.Name )
				.Append( " [label=\"" ).Append( transition.Message.Name ).Append( transition.Message.Direction == MessageDirection.Out ? "?" : "!" ).Append( "\"];" ).AppendLine();
		}

		protected override string GenerateFileName()
		{
			return contract.Name + ".dot";
		}
	}
}
