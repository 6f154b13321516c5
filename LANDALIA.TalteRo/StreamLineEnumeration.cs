using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace LANDALIA.TalteRo
{
    
    /// <summary>
    /// An enumeration for streaming lines of information.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "StreamLine")]
    public class StreamLineEnumeration : IEnumerable<string>
    {
        /// <summary>
        /// The stream reader which will contain the lines.
        /// </summary>
        private StreamReader reader;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamLineEnumeration"/> class.
        /// </summary>
        /// <param name="streamReader">The stream reader.</param>
        public StreamLineEnumeration(StreamReader streamReader)
        {
            // Every enumerator shares this reader, so enumerations continue from wherever the
            // reader has already got to.
            this.reader = streamReader;
        }

        #region IEnumerable<string> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<string> GetEnumerator()
        {
            // A new enumerator does not rewind the stream. It starts from the reader's current
            // position.
            return new StreamLineEnumerator(this);
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new StreamLineEnumerator(this);
        }

        #endregion

        /// <summary>
        /// An enumerator for the <see cref="StreamLineEnumeration"/>.
        /// </summary>
        private class StreamLineEnumerator : IEnumerator<string>
        {
            /// <summary>
            /// The stream reader which will contain the lines.
            /// </summary>
            private StreamReader reader;

            /// <summary>
            /// The current line in the enumeration.
            /// </summary>
            private string currentLine;

            /// <summary>
            /// Initializes a new instance of the <see cref="StreamLineEnumerator"/> class.
            /// </summary>
            /// <param name="enumeration">The enumeration to enumerate.</param>
            public StreamLineEnumerator(StreamLineEnumeration enumeration)
            {
                // The enumerator shares the reader and never owns it.
                this.reader = enumeration.reader;
            }

            #region IEnumerator<string> Members

            /// <summary>
            /// Gets the element in the collection at the current position of the enumerator.
            /// </summary>
            /// <returns>
            /// The element in the collection at the current position of the enumerator.
            /// </returns>
            public string Current
            {
                get { return this.currentLine; }
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                // Dropping the reference stops further reads, but the reader itself is not closed.
                // Calling MoveNext after Dispose throws NullReferenceException.
                this.reader = null;

                System.GC.SuppressFinalize(this);
            }

            #endregion

            #region IEnumerator Members

            /// <summary>
            /// Gets the current element in the collection.
            /// </summary>
            /// <returns>
            /// The current element in the collection.
            /// </returns>
            object IEnumerator.Current
            {
                get { return this.currentLine; }
            }

            /// <summary>
            /// Advances the enumerator to the next element of the collection.
            /// </summary>
            /// <returns>
            /// True if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
            /// </returns>
            public bool MoveNext()
            {
                // ReadLine returns null at end of stream, and that null is what ends the
                // enumeration.
                this.currentLine = reader.ReadLine();

                return this.currentLine != null;
            }

            /// <summary>
            /// Sets the enumerator to its initial position, which is before the first element in the collection.
            /// </summary>
            public void Reset()
            {
                // A forward-only reader cannot go back, so Reset always throws.
                throw new System.NotSupportedException();
            }

            #endregion
        }
    }
}
