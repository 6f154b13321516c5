using System.IO;

namespace LANDALIA.TalteRo
{
    /// <summary>
    /// Extension methods for the <see cref="FileInfo"/> class.
    /// </summary>
    public static class FileInfoExtensions
    {
        /// <summary>
        /// Creates the file info if it does not exist.
        /// </summary>
        /// <param name="fileInfo">The file info.</param>
        /// <returns>
        /// True if the file was created, false otherwise.
        /// </returns>
        public static bool CreateIfNotExists(this FileInfo fileInfo)
        {
            // Returns false for an existing file without touching its contents.
            if (fileInfo.Exists)
            {
                return false;
            }

            // Create returns an open stream. Disposing it at once releases the file handle so
            // other code can open the new empty file.
            using (fileInfo.Create())
            {
            }

            return true;
        }
    }
}
