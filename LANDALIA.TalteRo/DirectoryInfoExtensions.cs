using System.IO;

namespace LANDALIA.TalteRo
{
    /// <summary>
    /// Extension methods for the <see cref="DirectoryInfo"/> class.
    /// </summary>
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Creates the directory info if it does not exist.
        /// </summary>
        /// <returns>
        /// True if the directory was created, false otherwise.
        /// </returns>
        /// <param name="directory">The directory info.</param>
        public static bool CreateIfNotExists(this DirectoryInfo directory)
        {
            if (directory.Exists)
            {
                return false;
            }

            // Create also makes any missing parent directories.
            directory.Create();

            return true;
        }

       
        /// <summary>
        /// Combines the directory with the specified path.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="path">The path.</param>
        /// <returns>A string containing the combined directory and path.</returns>
        public static string CombinePath(this FileSystemInfo directory, string path)
        {
            // If path is rooted, Path.Combine returns path and ignores the directory.
            return Path.Combine(directory.FullName, path);
        }
    }
}
