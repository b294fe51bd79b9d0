using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// 以独立进程启动 HardwareMonitor.exe（传感器文件 + 替身 HID 设备），解码设备收到的第一份报告
public class StartTests
{
    [Fact]
    public void Start_SendsSensorValuesToDeviceAndLogsFirstPass()
    {
        string log;
        byte[] buffer = RunUntilFirstReport(
            "Cpu | AMD Ryzen 5 3600 | | Temperature | Core (Tctl/Tdie) | 65.4\n" +
            "Cpu | AMD Ryzen 5 3600 | | Fan | CPU Fan | 1100\n" +
            "Memory | Generic Memory | | Load | Memory | 40\n" +
            "GpuNvidia | NVIDIA GeForce GTX 1660 | | Temperature | GPU Core | 48\n" +
            "GpuNvidia | NVIDIA GeForce GTX 1660 | | Fan | GPU Fan 1 | 1350\n" +
            "Motherboard | MSI B450 | Nuvoton NCT6795D | Fan | Fan #1 | 900\n", out log);

        // The reading 65.4 is expected as 65 in the report.
        AssertReport(buffer, 65, 1100, 48, 1350);
        Assert.Equal(0x08, buffer[9]);
        // The hour and minute bytes may match now or one minute earlier, so a report written just
        // before the minute turned still passes.
        Assert.Contains(new[] { DateTime.Now, DateTime.Now.AddMinutes(-1) }, t => t.Hour == buffer[10] && t.Minute == buffer[11]);
        foreach (string name in new[] { "AMD Ryzen 5 3600", "Generic Memory", "NVIDIA GeForce GTX 1660", "MSI B450" })
        {
            Assert.Contains("###Hardware: " + name, log);
        }
        Assert.Contains("Subhardware: Nuvoton NCT6795D", log);
        Assert.Contains("CPU Sensor: Type:Fan   Name:CPU Fan  value:1100", log);
        Assert.Contains("RAM Sensor: Type:Load   Name:Memory  value:40", log);
        Assert.Contains("GPU Sensor: Type:Temperature   Name:GPU Core  value:48", log);
        Assert.Contains("Sub Sensor: Type:Fan   Name:Fan #1  value:900", log);
    }

    [Fact]
    public void Start_FallsBackToCpuTemperatureAndFastestBoardFan()
    {
        string log;
        byte[] buffer = RunUntilFirstReport(
            "Cpu | Intel Core i7-12700K | | Temperature | Core Max | 80\n" +
            "Cpu | Intel Core i7-12700K | | Temperature | CPU Package | 71\n" +
            "Cpu | Intel Core i7-12700K | | Voltage | Vcore | \n" +                  // 还没有读数
            "GpuIntel | Intel UHD Graphics 770 | | Temperature | GPU Core | \n" +    // 还没有读数
            "Motherboard | ASUS PRIME Z690-P | Nuvoton NCT6798D | Fan | Fan #1 | 900\n" +
            "Motherboard | ASUS PRIME Z690-P | Nuvoton NCT6798D | Fan | Fan #2 | 1250\n", out log);

        // Expected: CPU temperature 71 from CPU Package rather than Core Max 80, CPU fan 1250 as
        // the faster of the board fans 900 and 1250, GPU temperature 71 taken from the CPU because
        // the GPU reading is empty, and GPU fan 0.
        AssertReport(buffer, 71, 1250, 71, 0);
    }

    // 字节 1-8：CPU温度、CPU风扇、GPU温度、GPU风扇（低字节在前），非零字节按 Program 的掩码异或
    private static void AssertReport(byte[] b, int cpuTemp, int cpuFan, int gpuTemp, int gpuFan)
    {
        int[] values = { cpuTemp, cpuFan, gpuTemp, gpuFan };
        // Each masks[i] unmasks byte i+1 and is rebuilt from another byte of the report, so those
        // bytes must keep their places in the layout.
        int[] masks = { b[17] ^ 0x32, b[15] ^ 0x4b, b[18] ^ 0x27, b[13] ^ 0x01, b[20] ^ 0x8f, b[23] ^ 0x3c, b[21] ^ 0x5d, b[22] ^ b[23] };
        for (int i = 0; i < 8; i++)
        {
            // Example: cpuFan 1100 is 0x044C, so i=2 expects 0x4C in b[3] and i=3 expects 0x04 in
            // b[4]; a zero expected byte is compared without unmasking.
            int expected = (values[i / 2] >> (8 * (i % 2))) & 0xff;
            Assert.Equal(expected, expected == 0 ? b[i + 1] : b[i + 1] ^ masks[i]);
        }
    }

    private static byte[] RunUntilFirstReport(string sensors, out string log)
    {
        string dir = Path.Combine(Path.GetTempPath(), "HardwareMonitorTest_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        foreach (string file in new[] { "HardwareMonitor.exe", "LibreHardwareMonitorLib.dll", "HidLibrary.dll", "HidSharp.dll" })
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
        }
        File.WriteAllText(Path.Combine(dir, "sensors.txt"), sensors);
        string device = Path.Combine(dir, "AAAA_5555");
        File.WriteAllText(device, "");

        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "HardwareMonitor.exe") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        start.EnvironmentVariables["HID_STANDIN_DIR"] = dir;
        start.EnvironmentVariables["HOME"] = dir; // Mono 的注册表在 ~/.mono/registry：开机自启动登记留在临时目录
        string report = "";
        using (Process process = Process.Start(start))
        {
            // Reading stdout asynchronously drains the redirected pipe, so the child cannot block
            // on a full pipe.
            process.BeginOutputReadLine();
            // The loop checks every 100 ms for up to 600 tries, about a minute, until the file
            // holds a complete line.
            for (int i = 0; i < 600 && !report.Contains("\n"); i++)
            {
                Thread.Sleep(100);
                report = File.ReadAllText(device);
            }
            process.Kill();
            // Waiting for the exit releases the program's files before the log is read and the
            // folder is deleted.
            process.WaitForExit();
        }
        log = File.ReadAllText(Path.Combine(dir, "HardwareLog.txt"));
        Directory.Delete(dir, true);

        string[] bytes = report.Split('\n')[0].Split(' ');
        Assert.Equal(64, bytes.Length);
        Assert.Equal("01", bytes[0]);
        return bytes.Skip(1).Select(h => Convert.ToByte(h, 16)).ToArray();
    }
}
