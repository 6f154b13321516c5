using System.Runtime.InteropServices;

namespace LANDALIA.TalteRo.Win32Api
{
    /// <summary>
    /// Platform invoke declarations for kernel32.dll.
    /// </summary>
    public static class Kernel32
    {
        /// <summary>
        /// Retrieves the current usage of physical and virtual memory.
        /// </summary>
        /// <param name="buffer">The structure to fill; its <see cref="MemoryStatusEx.Length"/>
        /// must be set to the structure's size before the call.</param>
        /// <returns>True if the call succeeded.</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx buffer);
    }
}
