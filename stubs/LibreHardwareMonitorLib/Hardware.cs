// Stand-in for the package LibreHardwareMonitorLib, which is not served here and whose sensor
// reading (kernel driver, SMBus, embedded controller on Windows) no served package does. It holds
// only the members the program calls and reads every sensor from a plain text file, one sensor a
// line: hardware type | hardware name | sub-hardware name (empty for none) | sensor type | sensor
// name | value. The file is named by the environment variable LHM_SENSORS, else it is sensors.txt
// beside the program. Open() builds the hardware tree; each Update() re-reads the values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace LibreHardwareMonitor.Hardware
{
    /// <summary>
    /// This enum has fewer members than the library's HardwareType, which also has Storage, Network
    /// and others; Open parses each row's first field with Enum.Parse, so a row naming a type not
    /// listed here makes Open throw.
    /// </summary>
    public enum HardwareType { Motherboard, SuperIO, Cpu, Memory, GpuNvidia, GpuAmd, GpuIntel, Cooler }

    public enum SensorType { Voltage, Clock, Temperature, Load, Fan, Power }

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IComputer
    {
        void Traverse(IVisitor visitor);
    }

    public interface IParameter
    {
    }

    public interface ISensor
    {
        SensorType SensorType { get; }
        string Name { get; }
        float? Value { get; }
    }

    public interface IHardware
    {
        string Name { get; }
        HardwareType HardwareType { get; }
        ISensor[] Sensors { get; }
        IHardware[] SubHardware { get; }
        void Update();
        void Accept(IVisitor visitor);
    }

    public class Computer : IComputer
    {
        public bool IsCpuEnabled { get; set; }
        public bool IsGpuEnabled { get; set; }
        public bool IsMemoryEnabled { get; set; }
        public bool IsMotherboardEnabled { get; set; }
        public bool IsControllerEnabled { get; set; }

        public IList<IHardware> Hardware { get; } = new List<IHardware>();

        public void Open()
        {
            foreach (string[] row in SensorFile.Read())
            {
                var type = (HardwareType)Enum.Parse(typeof(HardwareType), row[0]);
                if (!IsEnabled(type))
                {
                    continue;
                }
                // Hardware is matched by name only, so two rows with the same name but different
                // types share one node with the first type, while the library keeps each device
                // separate.
                StubHardware hardware = Find(Hardware, row[1]) ?? Add(Hardware, new StubHardware(type, row[1], null));
                if (row[2].Length > 0)
                {
                    // Sub-hardware takes the row's first field as its type, so a Motherboard row
                    // gives a Motherboard sub-hardware, whereas in the library a board's Super I/O
                    // chip reports SuperIO.
                    hardware = Find(hardware.Sub, row[2]) ?? Add(hardware.Sub, new StubHardware(type, row[2], hardware));
                }
                hardware.SensorList.Add(new StubSensor((SensorType)Enum.Parse(typeof(SensorType), row[3]), row[4], SensorFile.Parse(row[5])));
            }
        }

        public void Close()
        {
            Hardware.Clear();
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitComputer(this);
        }

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware hardware in Hardware)
            {
                hardware.Accept(visitor);
            }
        }

        private bool IsEnabled(HardwareType type)
        {
            switch (type)
            {
                case HardwareType.Cpu: return IsCpuEnabled;
                case HardwareType.Memory: return IsMemoryEnabled;
                case HardwareType.GpuNvidia:
                case HardwareType.GpuAmd:
                case HardwareType.GpuIntel: return IsGpuEnabled;
                case HardwareType.Cooler: return IsControllerEnabled;
                default: return IsMotherboardEnabled;
            }
        }

        private static StubHardware Find(IList<IHardware> list, string name)
        {
            return list.OfType<StubHardware>().FirstOrDefault(h => h.Name == name);
        }

        private static StubHardware Add(IList<IHardware> list, StubHardware hardware)
        {
            list.Add(hardware);
            return hardware;
        }
    }

    internal static class SensorFile
    {
        public static string Path
        {
            get
            {
                return Environment.GetEnvironmentVariable("LHM_SENSORS")
                    ?? System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sensors.txt");
            }
        }

        // Rows of six trimmed fields; blank lines and lines starting with # are skipped.
        public static IEnumerable<string[]> Read()
        {
            return File.ReadAllLines(Path)
                .Where(line => line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
                .Select(line => line.Split('|').Select(field => field.Trim()).ToArray())
                .Where(row => row.Length == 6);
        }

        public static float? Parse(string value)
        {
            float result;
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : (float?)null;
        }
    }

    internal class StubSensor : ISensor
    {
        public StubSensor(SensorType type, string name, float? value)
        {
            SensorType = type;
            Name = name;
            Value = value;
        }

        public SensorType SensorType { get; }
        public string Name { get; }
        public float? Value { get; set; }
    }

    internal class StubHardware : IHardware
    {
        private readonly StubHardware _parent;
        public readonly List<StubSensor> SensorList = new List<StubSensor>();
        public readonly List<IHardware> Sub = new List<IHardware>();

        public StubHardware(HardwareType type, string name, StubHardware parent)
        {
            HardwareType = type;
            Name = name;
            _parent = parent;
        }

        public string Name { get; }
        public HardwareType HardwareType { get; }
        public ISensor[] Sensors { get { return SensorList.ToArray(); } }
        public IHardware[] SubHardware { get { return Sub.ToArray(); } }

        // Re-reads this hardware's own sensors from the file, so an edited value shows on the next tick.
        public void Update()
        {
            string top = _parent == null ? Name : _parent.Name;
            string sub = _parent == null ? "" : Name;
            foreach (string[] row in SensorFile.Read().Where(r => r[1] == top && r[2] == sub))
            {
                StubSensor sensor = SensorList.FirstOrDefault(s => s.SensorType.ToString() == row[3] && s.Name == row[4]);
                if (sensor != null)
                {
                    sensor.Value = SensorFile.Parse(row[5]);
                }
            }
        }

        public void Accept(IVisitor visitor)
        {
            visitor.VisitHardware(this);
        }
    }
}
