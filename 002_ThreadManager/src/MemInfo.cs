using System;
using System.Management;

namespace ThreadManager
{
    /// <summary>
    /// Sums memory figures over every row of a WMI query.
    /// </summary>
    public class MemInfo
    {
        public long TotalPageFileSpace { get; set; }
        public long TotalPhysicalMemory { get; set; }
        public long TotalVirtualMemory { get; set; }
        public long AvailableVirtualMemory { get; set; }

        /// <summary>
        /// Values add to the current totals, so calling it twice doubles them.
        /// </summary>
        public void ReamMemoryDetails()
        {
            ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk");
            foreach (var o in objectSearcher.Get())
            {
                TotalPageFileSpace += Convert.ToInt64(o["TotalPageFileSpace"]);
                TotalPhysicalMemory += Convert.ToInt64(o["TotalPhysicalMemory"]);
                TotalVirtualMemory += Convert.ToInt64(o["TotalVirtualMemory"]);
                AvailableVirtualMemory += Convert.ToInt64(o["AvailableVirtualMemory"]);
            }
        }
    }
}
