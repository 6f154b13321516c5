/*
 * Exception that only passes its message unchanged to Exception.
 */
using System;

namespace LANDALIA.TalteRo.Tune
{
    public class DuplicateMessageException : Exception
    {

        public DuplicateMessageException(string message)
            : base(message)
        { }
    }
}
