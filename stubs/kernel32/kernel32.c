/*
 * Stand-in for kernel32.dll's GlobalMemoryStatusEx, which Tune's Check mode calls to size the
 * verifier's memory limit. Built as libkernel32.dll.so, the name that .NET probes for
 * "kernel32.dll" on Linux; the figures come from sysinfo().
 */
#include <sys/sysinfo.h>

typedef struct
{
    unsigned int dwLength;
    unsigned int dwMemoryLoad;
    unsigned long long ullTotalPhys;
    unsigned long long ullAvailPhys;
    unsigned long long ullTotalPageFile;
    unsigned long long ullAvailPageFile;
    unsigned long long ullTotalVirtual;
    unsigned long long ullAvailVirtual;
    unsigned long long ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

int GlobalMemoryStatusEx(MEMORYSTATUSEX *status)
{
    struct sysinfo info;
    if (sysinfo(&info) != 0)
    {
        return 0;
    }

    status->ullTotalPhys = (unsigned long long)info.totalram * info.mem_unit;
    status->ullAvailPhys = (unsigned long long)info.freeram * info.mem_unit;
    status->ullTotalPageFile = status->ullTotalPhys + (unsigned long long)info.totalswap * info.mem_unit;
    status->ullAvailPageFile = status->ullAvailPhys + (unsigned long long)info.freeswap * info.mem_unit;
    status->dwMemoryLoad = (unsigned int)(100 - status->ullAvailPhys * 100 / status->ullTotalPhys);
    return 1;
}
