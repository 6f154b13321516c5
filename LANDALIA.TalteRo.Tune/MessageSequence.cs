using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace LANDALIA.TalteRo.Tune
{
    /// <summary>
    /// Parses one "a? -&gt; b! -&gt; State" sequence into parts (messages, choices, state names),
    /// then builds the implicit states and transitions it implies.
    /// </summary>
    public class MessageSequence
    {
        private bool processed = false;
        private string sequence;
        private Message startingMessage;
        private State startState;
        private Contract contract;
        private State endState;
        private List<object> parts;

        public MessageSequence(string sequence, State state)
        {
            this.Sequence = sequence;
            this.StartState = state;
            this.Contract = this.StartState.Contract;
            this.Parts = new List<object>();
            // Parsing runs at construction and may add new messages to the contract, so the
            // contract's message tables change just by building a sequence.
            PreProcess();
        }

        #region Public Properties

        public string Sequence
        {
            get { return sequence; }
            private set { sequence = value; }
        }

        public Message StartingMessage
        {
            get { return startingMessage; }
            private set { startingMessage = value; }
        }

        public State StartState
        {
            get { return startState; }
            private set { startState = value; }
        }

        public Contract Contract
        {
            get { return contract; }
            private set { contract = value; }
        }

        public State EndState
        {
            get { return endState; }
            set { endState = value; }
        }

        public List<object> Parts
        {
            get { return parts; }
            private set { parts = value; }
        }

        public bool IsAllOutbound
        {
            get
            {
                bool all = true;
                foreach(var m in Parts)
                {
                    if (m is Message)
                    {
                        if (((Message) m).Direction == MessageDirection.In)
                        {
                            all = false;
                            break;
                        }
                    }
                    // A message received in any branch of a choice counts too.
                    else if (m is SequenceChoice && ((SequenceChoice) m).Choices.Any(c => !c.IsAllOutbound))
                    {
                        all = false;
                        break;
                    }
                }
                return all;
            }
        }

        public IEnumerable<Message> OutMessages
        {
            get
            {
                return from m in Parts
                       where (m is Message) &&
                             ((Message)m).Direction == MessageDirection.Out
                       select (Message)m;
            }
        }

        public IEnumerable<Message> InMessages
        {
            get
            {
                return from m in Parts
                       where (m is Message) &&
                             ((Message)m).Direction == MessageDirection.In
                       select (Message)m;
            }
        }

        public IEnumerable<Message> Messages
        {
            get
            {
                return from m in Parts
                       where (m is Message)
                       select (Message)m;
            }
        }

        #endregion

        /// <summary>
        /// Idempotent: processing twice would add duplicate implicit states and transitions.
        /// </summary>
        internal void Process()
        {
            if (processed) return;
            ResolveStates();
            ProcessStatesAndMessages();
            ProcessChoices();
            processed = true;
        }

        /// <summary>
        /// Writes Promela code for this sequence. Messages in the given direction are sent; others
        /// are received. Choices become if/fi blocks. The code ends with a goto to the end state.
        /// </summary>
        internal string GeneratePromelaImplementation(MessageDirection messageDirection, int il, bool guardFirstAction)
        {
            Action Indent = () => il += 4;
            Action Outdent = () => il -= 4;

            var sb = new StringBuilder();
            string server = "Client";
            string impOrExp = "imp";
            // Out direction is the server side on channel "exp"; in direction is the client side
            // on "imp".
            if (messageDirection == MessageDirection.Out)
            {
                impOrExp = "exp";
                server = "Server";
            }

            var messages = from part in Parts
                           where part is Message || part is SequenceChoice
                           select part;

            var actions = new List<object>(messages);
            for (int i = 0; i < actions.Count; i++)
            {
                var message = actions[i] as Message;
                var choice = actions[i] as SequenceChoice;

                if (message != null)
                {
                    if (message.Direction == messageDirection)
                    {
                        // Inside a choice branch the first action needs a guard: a send gets "(1)
                        // ->", and a receive first tests the channel with Recv?[m].
                        if (i == 0 && guardFirstAction)
                        {
                            sb.AppendLine("(1) ->");
                            sb.Append(string.Empty.Indent(il));
                        }

                        sb.AppendLine("printf( \"[{0}] Sending {1}\\n\" );".ApplyFormat(server, message.PromelaName));
                        sb.AppendLine("{0}.Send!{1};".ApplyFormat(impOrExp, message.PromelaName).Indent(il));
                        sb.AppendLine();
                    }
                    else
                    {
                        if (guardFirstAction && i == 0)
                        {
                            sb.AppendLine("{0}.Recv?[{1}] -> {0}.Recv?{1} -> ".ApplyFormat(impOrExp, message.PromelaName));
                            sb.AppendLine("printf( \"[{0}] receiving {1}\\n\" );".ApplyFormat(server, message.PromelaName).Indent(il));
                        }
                        else
                        {
                            sb.AppendLine("{0}.Recv?{1};".ApplyFormat(impOrExp, message.PromelaName));
                            sb.AppendLine("printf( \"[{0}] receiving {1}\\n\" );".ApplyFormat(server, message.PromelaName).Indent(il));
                        }
                    }
                    sb.Append(string.Empty.Indent(il));
                    continue;
                }

                if (choice != null)
                {
                    sb.AppendLine("if");
                    sb.Append(string.Empty.Indent(il));
                    foreach (MessageSequence altSeq in choice.Choices)
                    {
                        sb.Append(":: ");
                        Indent();
                        // Branches start their own guard, so each "::" option begins with a
                        // guarded action.
                        sb.AppendLine(altSeq.GeneratePromelaImplementation(messageDirection, il, true));
                        Outdent();
                        sb.Append(string.Empty.Indent(il));
                    }
                    sb.AppendLine("fi;");
                    sb.Append(string.Empty.Indent(il));
                    continue;
                }

                Debug.Assert(false);
            }
            sb.AppendLine("goto {0};".ApplyFormat(EndState.Label));
            return sb.ToString();
        }

        public override string ToString()
        {
            return Sequence;
        }

        #region Private Member Methods

        private void PreProcess()
        {
            // split the pieces of the sequence by the "->" outside parentheses, so a choice's branches keep theirs
            string[] seqParts = Regex.Split(Sequence, @"->(?![^(]*\))").Where(p => p.Length > 0).ToArray();
            for (int i = 0; i < seqParts.Length; i++)
            {
                // remove any leading or trailing whitespace, and save the result
                string part = seqParts[i].Trim();
                // Throws on an empty part, for example the text "a? ->  -> b!".
                char delim = part[part.Length - 1];

                // if the part ends with '?' or '!' we have a message ...
                if (delim == '?' || delim == '!')
                {
                    // pull out the message's name
                    Message message = null;
                    string messageName = part.Substring(0, part.Length - 1).Trim();

                    // if we have an in message, attempt to find it ...
                    if (delim == '?')
                    {
                        if (!Contract.InMessages.TryGetValue(messageName, out message))
                        {
                            if (Contract.OutMessages.ContainsKey(messageName))
                            {
                                throw new InvalidMessageException("The '{0}' message has already been declared as an out message."
                                                                      .ApplyFormat(messageName));
                            }
                            else
                            {
                                // ... and create one if we don't find it.
                                message = new Message(messageName, MessageDirection.In.ToString());
                                Contract.InMessages.Add(messageName, message);
                            }
                        }
                    }
                    else if (delim == '!')
                    {
                        if (!Contract.OutMessages.TryGetValue(messageName, out message))
                        {
                            if (Contract.InMessages.ContainsKey(messageName))
                            {
                                throw new InvalidMessageException("The '{0}' message has already been declared as an in message."
                                                                      .ApplyFormat(messageName));
                            }
                            else
                            {
                                // ... and create one if we don't find it.
                                message = new Message(messageName, MessageDirection.Out.ToString());
                                Contract.OutMessages.Add(messageName, message);
                            }
                        }
                    }
                    Parts.Add(message);
                }
                else if (delim == ')')
                {
                    // remove the first and last parenthesis and process the interior as a choice of sequences
                    part = part.Substring(1, part.Length - 2);

                    // split the choices on "or" -- this should have already been checked with the regex ...
                    var choices = Regex.Split(part, @"\s+or\s+");
                    var seqChoice = new SequenceChoice(this);
                    for (int j = 0; j < choices.Length; j++)
                    {
                        var sequencePart = choices[j].Trim();
                        if (sequencePart.Length > 0)
                        {
                            // Each branch starts at the outer start state for now; ProcessChoices
                            // sets the real start and end states later.
                            var seq = new MessageSequence(sequencePart, StartState);
                            seqChoice.Choices.Add(seq);
                        }
                    }
                    Parts.Add(seqChoice);
                }
                else
                {
                    // Anything else is taken as a state name and resolved in ResolveStates.
                    Parts.Add(part);
                }
            }
        }

        private void ResolveStates()
        {
            // find all the state references and resolve the names to state objects
            for (int i = 0; i < Parts.Count; i++)
            {
                var statePart = Parts[i] as string;
                if (statePart != null)
                {
                    // A state name is allowed only as the final part; one in the middle throws.
                    if ((i > 0 && (Parts[i] is State)) || i < Parts.Count - 1)
                    {
                        throw new SubroutineStateNotSupportedException("Subroutine states are not supported.");
                    }
                    // Throws KeyNotFoundException if the named state is not defined.
                    Parts[i] = Contract.States[statePart];
                }
            }
        }

        private void ProcessStatesAndMessages()
        {
            // create all implicit states and transitions
            for (int i = 0; i < Parts.Count; i++)
            {
                State currentState = Parts[i] as State;
                State currentStateOrStart, nextStateOrEnd;
                if (i == 0)
                {
                    currentStateOrStart = StartState;
                }
                else
                {
                    currentStateOrStart = Parts[i - 1] as State;
                }
                // With no following part the next state is EndState, which is still null on the
                // first pass unless a caller set it.
                nextStateOrEnd = i < Parts.Count - 1 ? Parts[i + 1] as State : EndState;

                if (currentState == null)
                {
                    // if the current and next parts are not states ...
                    if (nextStateOrEnd == null)
                    {
                        // ... and we're at the end of the sequence ...
                        if (i == Parts.Count - 1)
                        {
                            // ... create a transition to the DONE state, ...
                            nextStateOrEnd = State.DoneState;
                            // ... add the DONE state explicitly if it hasn't been added ...
                            if (!Contract.States.ContainsKey(State.DoneState.Name))
                            {
                                Contract.States.Add(State.DoneState.Name, State.DoneState);
                            }
                            // ... set the end state. if it hasn't already been set.
                            if (EndState == null)
                            {
                                EndState = State.DoneState;
                            }
                        }
                        // otherwise, if next part is not a state ...
                        else
                        {
                            // ... create an implicit state node and add it to the explicit state
                            // it belongs to, where the writers list it, also inside a choice branch ...
                            State owner = StartState.IsExplicit ? StartState : StartState.FindExplicitParent();
                            var implicitState = new State("{0}__{1}".ApplyFormat(owner.Name, owner.ImplicitStates.Count + 1), StateKind.One.ToString(), false, false, StartState, Contract);
                            owner.ImplicitStates.Add(implicitState);

                            // ... and insert it into the stack at the next position ...
                            Parts.Insert(i + 1, implicitState);

                            // ... finally, set the following state to be the implicit state we just created.
                            nextStateOrEnd = implicitState;
                        }
                    }
                }
                else
                {
                    // if this is the last state and we don't already have an ending state ...
                    if (i == Parts.Count - 1)
                    {
                        if (EndState == null)
                        {
                            // ... set this to be the end state ...
                            EndState = currentState;
                        }
                        // ... and remove it.
                        Parts.RemoveAt(i);
                        // Returning here is safe because the final state is always the last part.
                        return;
                    }
                }
                // if the current part is a message and the start and next end states are states ...
                var message = Parts[i] as Message;
                if (message != null)
                {
                    // if the starting message hasn't been set yet ...
                    if (StartingMessage == null)
                    {
                        // ... set it to this message
                        StartingMessage = message;
                    }
                    // No transition is made when a choice sits on either side of the message; the
                    // choice's branches supply those links.
                    if ((currentStateOrStart != null) && (nextStateOrEnd != null))
                    {
                        // ... create and save a transition, ...
                        var transition = new Transition(currentStateOrStart, nextStateOrEnd, message);
                        message.Transitions.Add(transition);

                        // ... and add it to the contract's list of transitions.
                        Contract.Transitions.Add(transition);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after ProcessStatesAndMessages, so the implicit states around each choice already
        /// exist in Parts.
        /// </summary>
        private void ProcessChoices()
        {
            // resolve sequence choices, create implicit states and transitions
            for (int i = 0; i < Parts.Count; i++)
            {
                var choice = Parts[i] as SequenceChoice;
                if (choice != null)
                {
                    // process the alternates first so states are in the right orders ...
                    foreach (MessageSequence alt in choice.Choices)
                    {
                        // ... set the start state to the previous state ...
                        alt.StartState = i > 0 ? Parts[i - 1] as State : StartState;

                        // ... set the ending state to the next state, 
                        // or if there is no state following the choice, 
                        // set it to the end state ...
                        alt.EndState = i < Parts.Count - 1 ? Parts[i + 1] as State : EndState;
                        Debug.Assert(alt.StartState != null, "choice.State != null");
                        Debug.Assert(alt.EndState != null, "choice.EndState != null");

                        // ... and finally process the sequence.
                        alt.Process();
                    }
                }
            }
        }

        #endregion
    }
}
