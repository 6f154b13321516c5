/*
 * Holds the alternative branches of a parenthesised "(x? or y!)" part of a message sequence.
 * MessageSequence.PreProcess builds it with one MessageSequence per branch, and ProcessChoices
 * later sets each branch's start and end states.
 */
using System.Collections.Generic;

namespace LANDALIA.TalteRo.Tune
{
    /// <summary>
    /// An ambiguous/nondeterministic sequence - can follow any one of its Choices.
    /// </summary>
    public class SequenceChoice
    {
        private MessageSequence sequence;
        private List<MessageSequence> choices;

        public SequenceChoice(MessageSequence sequence)
        {
            Precondition.NotNull(sequence, "sequence");
            this.Sequence = sequence;
            this.Choices = new List<MessageSequence>();
        }

        public MessageSequence Sequence
        {
            get { return sequence; }
            private set { sequence = value; }
        }

        public List<MessageSequence> Choices
        {
            get { return choices; }
            private set { choices = value; }
        }
    }
}
