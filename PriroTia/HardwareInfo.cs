/*
 * Reads hardware identifiers through WMI: each getter passes a query and a property name to
 * ReadFirst, which returns the first non-null value, trimmed, or an empty string when no instance
 * has one.
 */
using System.Management;

namespace PriroTia
{
    //读取本机硬件信息
    public class HardwareInfo
    {
        //第一块硬盘的序列号
        public string GetHardDiskID()
        {
            return ReadFirst("SELECT SerialNumber FROM Win32_PhysicalMedia", "SerialNumber");
        }

        //CPU序列号
        public string GetCpuID()
        {
            return ReadFirst("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");
        }

        static string ReadFirst(string query, string property)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            // Instances whose property is null are skipped, so a later instance can still supply
            // the value.
            foreach (ManagementObject mo in searcher.Get())
            {
                object value = mo[property];
                if (value != null)
                {
                    return value.ToString().Trim();
                }
            }
            return string.Empty;
        }
    }
}
