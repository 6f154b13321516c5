/*
 * Exposes a text file as a sequence of its lines that is read lazily. Each GetEnumerator call
 * opens its own read-only stream, so the sequence can be enumerated more than once, and each pass
 * reads the file again from the start. A foreach disposes the enumerator, and with it the stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace LANDALIA.TalteRo.SpinResultExtraction {
    public class FileLineCollection : IEnumerable<string> {
        private readonly FileInfo fileInfo;

        public FileLineCollection(FileInfo fileInfo) {
            this.fileInfo = fileInfo;
        }

        #region Implementation of IEnumerable

        public IEnumerator<string> GetEnumerator() {
            return new FileLineEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return new FileLineEnumerator(this);
        }

        #endregion Implementation of IEnumerable

        #region Nested type: FileLineEnumerator

        private class FileLineEnumerator : IEnumerator<string>
        {
            private readonly StreamReader reader;
            private string currentLine;
            private bool disposed = false;

            public FileLineEnumerator(FileLineCollection collection) {
                // The file is opened when the enumerator is built, not on the first MoveNext, so a
                // missing file fails as soon as enumeration starts. FileShare.Read lets other
                // readers open the file meanwhile but blocks writers.
                reader =
                    new StreamReader(collection.fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read));
            }

            #region Implementation of IEnumerator

            public string Current {
                get { return currentLine; }
            }

            // Methods: Public
            public void Dispose() {
                if (disposed) return;

                if (reader != null) {
                    reader.Dispose();
                }

                disposed = true;
            }

            object IEnumerator.Current {
                get { return Current; }
            }

            public bool MoveNext() {
                // ReadLine returns null at end of file, which ends enumeration and leaves Current
                // null.
                currentLine = reader.ReadLine();
                return currentLine != null;
            }

            public void Reset() {
                // Rewinding is not supported; call GetEnumerator again to open a fresh stream
                // instead.
                throw new NotSupportedException();
            }

            #endregion Implementation of IEnumerator
        }

        #endregion Nested type: FileLineEnumerator
    }
}
