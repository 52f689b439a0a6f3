/*
 * Reads page-file, physical and virtual memory totals from the WMI Win32_OperatingSystem class
 * into four properties, all in kilobytes.
 */
using System;
using System.Management;

namespace ThreadManager
{
    public class MemInfo
    {
        public long TotalPageFileSpace { get; set; }
        public long TotalPhysicalMemory { get; set; }
        public long TotalVirtualMemory { get; set; }
        public long AvailableVirtualMemory { get; set; }

        public void ReamMemoryDetails()
        {
            // Win32_OperatingSystem gives each figure in kilobytes.
            using (ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            using (ManagementObjectCollection rows = objectSearcher.Get())
            foreach (var o in rows)
            {
                // Values are added with +=, so a second call on the same instance doubles each
                // total; Convert.ToInt64 turns a null property into 0.
                TotalPageFileSpace += Convert.ToInt64(o["SizeStoredInPagingFiles"]);
                TotalPhysicalMemory += Convert.ToInt64(o["TotalVisibleMemorySize"]);
                TotalVirtualMemory += Convert.ToInt64(o["TotalVirtualMemorySize"]);
                AvailableVirtualMemory += Convert.ToInt64(o["FreeVirtualMemory"]);
            }
        }
    }
}
