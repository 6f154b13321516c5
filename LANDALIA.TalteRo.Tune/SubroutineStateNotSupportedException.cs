/*
 * Message-only exception that ContractTranslator reports by its Message text alone.
 */
using System;

namespace LANDALIA.TalteRo.Tune
{
    public class SubroutineStateNotSupportedException : Exception
    {
        public SubroutineStateNotSupportedException(string message)
            : base(message)
        { }

    }
}
