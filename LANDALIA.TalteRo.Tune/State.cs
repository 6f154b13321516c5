/*
 * Represents one state of a contract and derives its Promela name, in-property name and upper-case
 * label from its name. Five static sentinel states are built with no contract, so they are counted
 * nowhere. A state created with a contract adds one to that contract's StateCount and to the
 * global TotalStates. Transitions into and out of a state are looked up in its contract's
 * Transitions list, and a state with no message sequences counts as a contract end state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANDALIA.TalteRo.Tune
{
    public class State
    {
        public const string StatePrefix = "STATE_";

        public const string InPropertyPrefix = "pIN_";

        /// <summary>
        /// These shared states have a null contract, so they never touch any StateCount or
        /// TotalStates, and their transition queries can't be used, since those read Contract.
        /// </summary>
        public static readonly State DoneState = new State("_Done", "One", false, null);
        public static readonly State ExpClosedState = new State("_ExpClosed", "One", false, null);
        public static readonly State ImpClosedState = new State("_ImpClosed", "One", false, null);
        public static readonly State ChannelClosedState = new State("_ChannelClosed", "One", false, null);
        public static readonly State ChannelErrorState = new State("_ChannelError", "One", false, null);

        public static int TotalStates;

        public State(string name, string kind, bool isExplicit, Contract contract)
            : this(name, kind, isExplicit, false, null, contract)
        {
        }

        public State(string name, string kind, bool isExplicit, bool overrides, State parentState, Contract contract)
        {
            Precondition.NotNullOrEmpty(name, "name");

            Name = name;
            // A null or empty kind means One; any other text is matched to a StateKind name
            // ignoring case, and an unknown name makes Enum.Parse throw ArgumentException.
            Kind = String.IsNullOrEmpty(kind) ? StateKind.One : (StateKind)Enum.Parse(typeof(StateKind), kind, true);
            IsExplicit = isExplicit;
            Overrides = overrides;
            Contract = contract;
            Parent = parentState;

            MessageSequences = new List<MessageSequence>();
            ImplicitStates = new List<State>();

            // For a state named "Idle" this gives the PromelaName "STATE_Idle", the InProperty
            // "pIN_STATE_Idle" and the Label "IDLE".
            PromelaName = StatePrefix + Name;
            InProperty = InPropertyPrefix + PromelaName;
            Label = Name.ToUpper();

            if (contract != null)
            {
                contract.StateCount += 1;
                TotalStates++;
            }
            
        }

        public string Name { get; private set; }

        public string PromelaName { get; private set; }

        public string WSATName
        {
            get
            {
                return Name;
            }
        }

        public string InProperty { get; private set; }

        public string Label { get; private set; }

        public StateKind Kind { get; private set; }

        public bool IsExplicit { get; private set; }

        public Contract Contract { get; private set; }

        public List<MessageSequence> MessageSequences { get; private set; }

        public List<State> ImplicitStates { get; private set; }

        public bool IsContractEndState
        {
            get
            {
                // A state counts as an end state whenever it has no sequences, so a new state is
                // one until its first sequence is added.
                return MessageSequences.Count == 0;
            }
        }

        public bool Overrides { get; private set; }

        public State Parent { get; private set; }

        /// <summary>
        /// Walks up the Parent chain and returns the nearest explicit ancestor, skipping implicit
        /// ones. The state itself is never returned, and the result is null when no ancestor is
        /// explicit.
        /// </summary>
        public State FindExplicitParent()
        {
            if (Parent == null)
            {
                return null;
            }
            else if (Parent.IsExplicit)
            {
                return Parent;
            }
            else
                return Parent.FindExplicitParent();
            
        }

        /// <summary>
        /// The query is lazy and matches states by reference, so it reflects Contract.Transitions
        /// as it stands when it is enumerated.
        /// </summary>
        internal IEnumerable<Transition> GetTransitionsIn()
        {
            return from t in Contract.Transitions
                   where t.ToState == this
                   select t;
        }

        internal IEnumerable<Transition> GetTransitionsOut()
        {
            return from t in Contract.Transitions
                   where t.FromState == this
                   select t;
        }

        internal void ProcessMessageSequences()
        {
            foreach (var messageSequence in MessageSequences)
            {
                messageSequence.Process();
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
