// Stand-in for Windows WMI (System.Management; Mono throws "not implemented"). Only what ConfigController.GetSystemDiskNo
// calls: ManagementClass("Win32_PhysicalMedia" | "Win32_OperatingSystem").GetInstances(), mo.Properties[name].Value.
// Win32_PhysicalMedia: one object per disk in /sys/block (those with a device), Tag \\.\PHYSICALDRIVE<n>, SerialNumber
// from the disk's serial file (null when it has none). Win32_OperatingSystem: Name "<PRETTY_NAME>|/|\Device\Harddisk<n>\Partition<p>"
// for the disk holding the root file system, as Windows names its system disk.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// WMI 类
    /// </summary>
    public class ManagementClass
    {
        private string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// 该类的全部实例
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> list = new List<ManagementObject>();
            string[] disks = Disks();
            // Only Win32_PhysicalMedia and Win32_OperatingSystem are known, and they fill just
            // Tag, SerialNumber and Name. Any other class name gives an empty collection, where
            // WMI returns that class's instances.
            if (path == "Win32_PhysicalMedia")
            {
                for (int i = 0; i < disks.Length; i++)
                {
                    ManagementObject mo = new ManagementObject();
                    mo.Properties["Tag"].Value = "\\\\.\\PHYSICALDRIVE" + i;
                    mo.Properties["SerialNumber"].Value = ReadFirst(disks[i] + "/device/serial", disks[i] + "/serial");
                    list.Add(mo);
                }
            }
            else if (path == "Win32_OperatingSystem")
            {
                string os = "Linux";
                foreach (string line in ReadLines("/etc/os-release"))
                    if (line.StartsWith("PRETTY_NAME="))
                        os = line.Substring(12).Trim('"');
                ManagementObject mo = new ManagementObject();
                mo.Properties["Name"].Value = os + "|/|" + RootDisk(disks);
                list.Add(mo);
            }
            return new ManagementObjectCollection(list);
        }

        // 有实际设备的磁盘目录 /sys/block/<name>
        private static string[] Disks()
        {
            if (!Directory.Exists("/sys/block"))
                return new string[0];
            return Directory.GetDirectories("/sys/block").Where(d => Directory.Exists(d + "/device")).OrderBy(d => d).ToArray();
        }

        // 根文件系统所在磁盘/分区，Windows 的 \Device\Harddisk<n>\Partition<p> 形式
        private static string RootDisk(string[] disks)
        {
            string dev = "";
            foreach (string line in ReadLines("/proc/self/mountinfo"))
            {
                string[] f = line.Split(' ');
                if (f.Length > 4 && f[4] == "/")
                    dev = f[2];
            }
            for (int i = 0; i < disks.Length; i++)
            {
                if (ReadFirst(disks[i] + "/dev") == dev)
                    return "\\Device\\Harddisk" + i + "\\Partition0";
                foreach (string part in Directory.GetDirectories(disks[i]))
                    if (File.Exists(part + "/partition") && ReadFirst(part + "/dev") == dev)
                        return "\\Device\\Harddisk" + i + "\\Partition" + ReadFirst(part + "/partition");
            }
            return "";
        }

        private static string ReadFirst(params string[] files)
        {
            foreach (string f in files)
                if (File.Exists(f))
                    return File.ReadAllText(f).Trim();
            return null;
        }

        private static string[] ReadLines(string file)
        {
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }
    }

    /// <summary>
    /// WMI 实例集合
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> list;

        internal ManagementObjectCollection(List<ManagementObject> list)
        {
            this.list = list;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    /// <summary>
    /// WMI 实例
    /// </summary>
    public class ManagementObject
    {
        public PropertyDataCollection Properties = new PropertyDataCollection();
    }

    /// <summary>
    /// 实例的属性集合
    /// </summary>
    public class PropertyDataCollection
    {
        private Dictionary<string, PropertyData> items = new Dictionary<string, PropertyData>();

        public PropertyData this[string name]
        {
            get
            {
                // Reading a property that was never set gives a new PropertyData with a null Value
                // here, whereas System.Management throws a ManagementException for a name the
                // class lacks.
                if (!items.ContainsKey(name))
                    items[name] = new PropertyData();
                return items[name];
            }
        }
    }

    /// <summary>
    /// 属性值
    /// </summary>
    public class PropertyData
    {
        public object Value;
    }
}
