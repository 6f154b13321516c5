/*
 * Reports a command-line value that cannot be converted to the option's type. It is thrown by
 * CommandLineOption.SetValue and GetTypeParseMethod, and Parse catches it and adds its message to
 * Errors.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace LANDALIA.TalteRo.CommandLine
{
    [global::System.Serializable]
    public class CommandLineParseException : Exception
    {
        public CommandLineParseException() { }
        public CommandLineParseException( string message ) : base( message ) { }

        public CommandLineParseException( string message, Exception innerException )
            : base( message, innerException )
        {
        }

        /// <summary>
        /// The serialization constructor lets the exception be rebuilt after it is deserialized.
        /// </summary>
        protected CommandLineParseException(
            SerializationInfo info,
            StreamingContext context )
            : base( info, context )
        {
        }
    }
}
