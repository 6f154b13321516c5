/*
 * Exception that only passes its message unchanged to Exception.
 */
using System;

namespace LANDALIA.TalteRo.Tune
{
    public class DuplicateStateException : Exception
    {

        public DuplicateStateException(string message)
            : base(message)
        { }
    }
}
