/*
 * Message-only exception; ContractTranslator logs its Message and files the source under Errors.
 */
using System;

namespace LANDALIA.TalteRo.Tune
{
    public class InvalidMessageException : Exception
    {
        public InvalidMessageException(String message)
            : base(message)
        { }
    }
}
