/*
 * Holds one contract message with its direction and derives the names that generated models use
 * for it. The two static ChannelClosed instances stand for channel closure in each direction.
 */
using System;
using System.Collections.Generic;

namespace LANDALIA.TalteRo.Tune
{
    public class Message
    {
        #region Member variables

        public const string OutputMessagePrefix = "OMSG_";
        public const string InputMessagePrefix = "IMSG_";
        public const string SentPropertyPrefix = "pSENT_";

        /// <summary>
        /// Both are named ChannelClosed but differ in PromelaName: OMSG_ChannelClosed versus
        /// IMSG_ChannelClosed.
        /// </summary>
        public static readonly Message ChannelClosedOutMessage = new Message("ChannelClosed", "Out");
        public static readonly Message ChannelClosedInMessage = new Message("ChannelClosed", "In");

        #endregion

        #region Constructor(s)

        public Message(string name, string direction)
        {
            Precondition.NotNullOrEmpty(name, "name");
            Precondition.NotNullOrEmpty(direction, "direction");

            this.Name = name;
            // Parsing ignores case, so "out" or "OUT" both give Out; e.g. Message("Open", "Out")
            // gets PromelaName OMSG_Open and SentProperty pSENT_OMSG_Open, while any other
            // direction takes the IMSG_ prefix.
            this.Direction = (MessageDirection)Enum.Parse(typeof(MessageDirection), direction, true);
            this.PromelaName = ( this.Direction == MessageDirection.Out ? OutputMessagePrefix : InputMessagePrefix ) + this.Name;
            this.SentProperty = SentPropertyPrefix + this.PromelaName;

            this.Transitions = new List<Transition>();
        }
        #endregion

        #region Properties

        public String PromelaName { get; private set; }

        public String WSATName
        {
            get
            {
                return Name;
            }
        }

        public String Name { get; private set; }
        public String SentProperty { get; private set; }
        public MessageDirection Direction { get; private set; }
        public List<Transition> Transitions { get; private set; }

        #endregion

        #region ToString

        public override string ToString()
        {
            // Out messages print as Open!, in messages as Open?.
            return Name + ( Direction == MessageDirection.Out ? "!" : "?" );
        }

        #endregion

    }
}
