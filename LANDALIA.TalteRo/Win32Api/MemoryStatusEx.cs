using System.Runtime.InteropServices;

namespace LANDALIA.TalteRo.Win32Api
{
    /// <summary>
    /// The native MEMORYSTATUSEX structure filled by <see cref="Kernel32.GlobalMemoryStatusEx"/>.
    /// The fields keep the native order and sizes, since the native call writes every one of them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MemoryStatusEx
    {
        /// <summary>
        /// The size of the structure in bytes.
        /// </summary>
        public uint Length;

        /// <summary>
        /// The percentage of physical memory in use.
        /// </summary>
        public uint MemoryLoad;

        /// <summary>
        /// The total physical memory in bytes.
        /// </summary>
        public ulong TotalPhysical;

        /// <summary>
        /// The available physical memory in bytes.
        /// </summary>
        public ulong AvailablePhysical;

        /// <summary>
        /// The committed memory limit in bytes.
        /// </summary>
        public ulong TotalPageFile;

        /// <summary>
        /// The memory that can still be committed, in bytes.
        /// </summary>
        public ulong AvailablePageFile;

        /// <summary>
        /// The size of the user-mode virtual address space in bytes.
        /// </summary>
        public ulong TotalVirtual;

        /// <summary>
        /// The unreserved and uncommitted user-mode virtual memory in bytes.
        /// </summary>
        public ulong AvailableVirtual;

        /// <summary>
        /// Reserved; always zero.
        /// </summary>
        public ulong AvailableExtendedVirtual;
    }
}
