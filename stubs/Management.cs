// Stand-in for WMI (System.Management), which Mono has in name only: only what HardwareInfo calls.
// The ids come from this machine: Win32_PhysicalMedia's SerialNumber from /etc/machine-id,
// Win32_Processor's ProcessorId from the first processor in /proc/cpuinfo; the same on every call.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(queryString, @"SELECT\s+(\w+)\s+FROM\s+(\w+)", RegexOptions.IgnoreCase);
            ManagementObjectCollection result = new ManagementObjectCollection();
            ManagementObject mo = new ManagementObject();
            switch (m.Groups[2].Value)
            {
                case "Win32_PhysicalMedia":
                    mo[m.Groups[1].Value] = File.ReadAllText("/etc/machine-id").Trim();
                    break;
                case "Win32_Processor":
                    mo[m.Groups[1].Value] = ProcessorId();
                    break;
                // A class other than these two gives an empty collection here, where WMI throws a
                // ManagementException. SELECT * and lists of several properties also fail the
                // pattern and land here. Where real WMI gives one object per disk or processor,
                // this gives one.
                default:
                    return result;
            }
            result.Add(mo);
            return result;
        }

        static string ProcessorId()
        {
            string[] keys = { "vendor_id", "cpu family", "model", "stepping", "CPU implementer", "CPU variant", "CPU part", "CPU revision" };
            List<string> values = new List<string>();
            foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
            {
                if (line.Trim().Length == 0)
                {
                    break;
                }
                string[] kv = line.Split(new char[] { ':' }, 2);
                if (kv.Length == 2 && Array.IndexOf(keys, kv[0].Trim()) >= 0)
                {
                    values.Add(kv[1].Trim());
                }
            }
            return string.Join("-", values.ToArray());
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObject : Dictionary<string, object>
    {
    }
}
