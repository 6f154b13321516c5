using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LANDALIA.TalteRo
{
    /// <summary>
    /// Extension methods for the <see cref="Stream"/> class.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Gets an enumerator of string lines from the stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>An enumeration of string lines in the stream.</returns>
        public static IEnumerable<string> GetLines(this Stream stream)
        {
            // The reader is never disposed here, so the stream stays open until the caller closes
            // it.
            StreamReader reader = new StreamReader(stream);
            return reader.GetLines();
        }

        /// <summary>
        /// Gets an enumerator of string lines from the stream reader.
        /// </summary>
        /// <param name="reader">The stream.</param>
        /// <returns>An enumeration of string lines in the stream.</returns>
        public static IEnumerable<string> GetLines(this StreamReader reader)
        {
            // Lines are read lazily from the shared reader, so the sequence can only be enumerated
            // once.
            return new StreamLineEnumeration(reader);
        }
    }
}
