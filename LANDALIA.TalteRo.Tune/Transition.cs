/*
 * Records one step of a contract's state machine: leaving FromState on Message and arriving at
 * ToState. MessageSequence creates these while processing sequences and adds each to its message's
 * and its contract's Transitions lists; the constructor rejects null for all three parts.
 */
using System;
using System.Linq;

namespace LANDALIA.TalteRo.Tune
{
    /// <summary>
    /// An explicit transition.
    /// </summary>
    public class Transition
    {
        private State fromState;
        private State toState;
        private Message message;

        public Transition(State fromState, State toState, Message message)
        {
            Precondition.NotNull(fromState, "fromState");
            Precondition.NotNull(toState, "toState");
            Precondition.NotNull(message, "message");

            this.FromState = fromState;
            this.ToState = toState;
            this.Message = message;
        }

        #region Public Properties

        public State FromState
        {
            get { return fromState; }
            private set { fromState = value; }
        }

        public State ToState
        {
            get { return toState; }
            private set { toState = value; }
        }

        public Message Message
        {
            get { return message; }
            private set { message = value; }
        }

        public bool IsOutbound
        {
            get
            {
                if (FromState.IsExplicit)
                {
                    return Message.Direction == MessageDirection.Out;
                }
                // this is an implicit state
                else
                {
                    // Direction comes from the step leaving the explicit state, and Single throws
                    // unless exactly one transition enters FromState. Example: in "a! -> b? ->
                    // Idle", the b? step starts at an implicit state reached by a!, so it counts
                    // as outbound.
                    var parent = FromState.GetTransitionsIn().Where(t => t.ToState == FromState).Single();
                    return parent.IsOutbound;
                }
            }
        }
        #endregion

        public override string ToString()
        {
            return FromState + " -> " + ToState + " on " + Message;
        }
    }
}
