/*
 * Samples hardware sensors through LibreHardwareMonitor in a loop and packs CPU and GPU
 * temperatures, fan speeds, the local time and random bytes into a 64-byte buffer. It masks the
 * reading bytes and sends the buffer to the HID device through HidCommunicator. It then passes the
 * shared HardwareStatus to the floating window. Main lets only one instance run by using a named
 * mutex, creates the form before starting the worker, and runs the form's message loop on its own
 * thread. The worker stops when the form reports an exit request, and Main releases the mutex
 * after the message loop returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

using FloatingBrightnessControl;

using HidLibrary;
using LibreHardwareMonitor.Hardware;
using AutoStartDemo;
using System.Security.Cryptography;

public class Program
{
    // 主机APP
    static Computer computer = null;
    /// <summary>
    /// Passed to computer.Accept at the start of each tick so that every hardware item is refreshed
    /// before its sensors are read.
    /// </summary>
    static UpdateVisitor update = null;
    static byte ver = 0;

    static int cpu_temp = 0;        // cpu温度
    static int cpu_temp1 = 0;       // cpu温度
    /// <summary>
    /// Fan0 collects the highest sub-hardware fan speed on each tick and stands in for the CPU fan
    /// when no CPU Fan sensor reports.
    /// </summary>
    static int Fan0 = 0;            // 其他风扇
    static int Fan1 = 0;            // 其他风扇
    /// <summary>
    /// Reset to 0 on each tick; it ends up holding the CPU Fan reading or, failing that, Fan0.
    /// </summary>
    static int FanCPU = 0;          // CPU风扇
    /// <summary>
    /// gpu_temp and gpu_fan survive across ticks and supply report bytes 5 to 8.
    /// </summary>
    static int gpu_temp = 0;        // gpu温度
    static int gpu_fan = 0;         // gpu风扇
    static short drive_c_load = 50;   // C盘使用情况

    /// <summary>
    /// Makes the first tick dump every hardware item and sensor to the console and the log; it is
    /// cleared after that tick's scan.
    /// </summary>
    static bool bfirstshow = true;   // 第一次展示信息
    static bool bReqAuth = true;    // 请求认证

    /// <summary>
    /// Created by the worker; the same instance is rewritten on each tick and handed to the form.
    /// </summary>
    static HardwareStatus _hardwareStatus = null;      // 初始化硬件信息
    /// <summary>
    /// Created in Main before the worker starts; the worker polls it for exit and pushes each
    /// snapshot to it.
    /// </summary>
    static FloatingForm _floatingForm = null;         // 显示浮窗

    // 设备VID/PID
    const int VID = 0xAAAA;
    const int PID = 0x5555;

    const byte OutEndpoint = 0x01;// 输出端点（OUT方向，HID标准通常为0x01）
    /// <summary>
    /// Size of the report buffer; SendHexData copies only bytes 0 through 62 of it.
    /// </summary>
    const int ReportLength = 64;    // 长度
    const byte ReportId = 0x00;     // 报告类型

    const int LoopInterval = 1000;  // 定时器循环时间

    /// <summary>
    /// Held by the first instance for its whole run; a later instance detects it by name.
    /// </summary>
    private static Mutex _appMutex;
    private const string UniqueMutexName = "SingleWellaTec_6F25B481-8E7E-4F3D-8868-78BFF074E789";
    /// <summary>
    /// Sampling loop on a thread-pool task: refresh sensors, fill _hardwareStatus, send one report,
    /// update the window, then wait LoopInterval ms. It ends when the form requests exit.
    /// </summary>
    static async Task WorkerMethodAsync()
    {
        Console.WriteLine("主线程启动...");
        // One communicator serves every tick, and it reopens the device on each send.
        HidCommunicator communicator = new HidCommunicator();

        byte[] hexData = new byte[ReportLength];
        // A new array is already zeroed; bytes 28 to 63 are never written later and stay zero.
        Array.Clear(hexData, 0, ReportLength);

        // Byte 0 becomes the first byte of the report data when SendHexData copies the buffer.
        hexData[0] = 0x01; //ReportId  01

        // The sampling runs on a thread-pool task, so the calling thread is released at its first
        // await.
        await Task.Run(async () =>
        {
            // 线程的执行代码
            computer = new Computer
            {
                IsCpuEnabled = true,
                IsGpuEnabled = true,
                IsMemoryEnabled = true,
                IsMotherboardEnabled = true,
                IsControllerEnabled = true
            };
            _hardwareStatus = new HardwareStatus(); // 初始化硬件信息
            computer.Open();
            update = new UpdateVisitor();

            // Exit is checked once per tick, so closing can take up to one LoopInterval plus a scan.
            // computer.Close runs only after this loop ends.
            while (_floatingForm.isReqExitMain() == false)
            {
                // Per-tick values start from zero. gpu_fan and gpu_temp are not reset, so they
                // keep the last value seen if their sensors disappear.
                Fan0 = 0;
                FanCPU = 0;
                cpu_temp = 0;
                cpu_temp1 = 0;
                // Refreshes every hardware item and its sub-hardware through UpdateVisitor before
                // the reads below.
                computer.Accept(update);
                _hardwareStatus.CpuFrequency = 0;   //CpuFrequency由于是累计，需要强制初始化0值
                // -1 means no GPU Core temperature was seen this tick; it is checked after the
                // scan.
                _hardwareStatus.GpuTemperature = -1;

                // 遍历所有硬件组件
                foreach (var hardware in computer.Hardware)
                {
                    if (bfirstshow == true)
                    {
                        Console.WriteLine("###Hardware: {0}", hardware.Name);
                        FileLogger.WriteLine("###Hardware: {0}", hardware.Name);
                    }

                    bool isAMD = false;

                    // CPU
                    if (hardware.HardwareType == HardwareType.Cpu)
                    {
                        // The vendor is taken from the name, so any CPU whose name lacks AMD is
                        // handled as Intel; this line is logged and printed on every tick, not
                        // only the first.
                        if (hardware.Name.Contains("AMD"))
                        {
                            isAMD = true;
                            FileLogger.WriteLine("AMD CPU\n");
                        }
                        else
                        {
                            // intel处理
                            FileLogger.WriteLine("Intel CPU\n");
                        }

                        // Every sensor of the CPU item is tested against each category below; any
                        // Voltage sensor overwrites CpuVoltage, so the last one listed wins.
                        foreach (var sensor in hardware.Sensors)
                        {
                            if (bfirstshow == true)
                            {
                                Console.WriteLine("\tCPU Sensor: Type:{0}   Name:{1}  value:{2}", sensor.SensorType, sensor.Name, sensor.Value);
                                FileLogger.WriteLine("\tCPU Sensor: Type:{0}   Name:{1}  value:{2}", sensor.SensorType, sensor.Name, sensor.Value);
                            }
                            if (sensor.Value == null) continue;   // 还没有读数的传感器本次跳过

                            // 获取CPU温度
                            if (sensor.SensorType == SensorType.Temperature)
                            {
                                // Intel uses only a name containing CPU Package, while on AMD a
                                // Tdie sensor also matches, and the later matching sensor in the
                                // list wins. With no match, the value from an earlier tick stays.
                                if (sensor.Name.Contains("CPU Package"))
                                {
                                    _hardwareStatus.CpuTemperature = (int)sensor.Value;
                                }
                                if (isAMD == true)
                                {
                                    if (sensor.Name.Contains("Tdie"))
                                    {
                                        _hardwareStatus.CpuTemperature = (int)sensor.Value;
                                    }
                                }
                            }

                            // Only a CPU Fan sensor on the CPU item counts here; other fans are
                            // collected in the sub-hardware loop.
                            if (sensor.SensorType == SensorType.Fan && sensor.Name.Contains("CPU Fan"))
                            {
                                FanCPU = (int)sensor.Value;
                            }

                            // 获取CPU电压
                            if (sensor.SensorType == SensorType.Voltage)
                            {
                                //intel cpu Vcore, amd cpu VID, ecq  cpu Core
                                _hardwareStatus.CpuVoltage = sensor.Value.Value;
                            }

                            // 获取CPU功率
                            if (sensor.SensorType == SensorType.Power)
                            {
                                if (sensor.Name.Contains("Package"))
                                {
                                    _hardwareStatus.CpuPower = (float)sensor.Value;
                                }
                            }
                            // 获取CPU频率
                            if (sensor.SensorType == SensorType.Clock)
                            {
                                // Keeps the highest CPU clock after truncating it to int, so
                                // clocks of 100, 4200.7 and 3900 leave 4200. This depends on the
                                // reset to 0 at the top of the tick.
                                if (_hardwareStatus.CpuFrequency < (int)sensor.Value)
                                {
                                    _hardwareStatus.CpuFrequency = (int)sensor.Value;
                                }
                            }

                            // 获取CPU使用率
                            if (sensor.SensorType == SensorType.Load)
                            {
                                // Only the CPU Total load is used; per-core loads are ignored.
                                if (sensor.Name.Contains("CPU Total"))
                                {
                                    _hardwareStatus.CpuUsage = (float)sensor.Value;
                                }
                            }
                        }

                    }

                    // 内存
                    if (hardware.HardwareType == HardwareType.Memory)
                    {
                        foreach (var sensor in hardware.Sensors)
                        {
                            if (bfirstshow == true)
                            {
                                Console.WriteLine("\n RAM Sensor: Type:{0}   Name:{1}  value:{2}", sensor.SensorType, sensor.Name, sensor.Value);
                                FileLogger.WriteLine("\n RAM Sensor: Type:{0}   Name:{1}  value:{2}", sensor.SensorType, sensor.Name, sensor.Value);
                            }
                            if (sensor.Value == null) continue;   // 还没有读数的传感器本次跳过
                            
                            // 检查传感器类型为负载
                            if (sensor.SensorType == SensorType.Load)
                            {
                                // Exact match: only the sensor named Memory sets DdrUsage.
                                if (sensor.Name.Equals("Memory"))
                                {
                                    _hardwareStatus.DdrUsage = (float)sensor.Value;
                                }
                            }

                        }

                    }

                    // GPU
                    if (hardware.HardwareType == HardwareType.GpuNvidia || hardware.HardwareType == HardwareType.GpuAmd || hardware.HardwareType == HardwareType.GpuIntel)
                    {
                        if (bfirstshow == true)
                        {
                            Console.WriteLine("Get GPU Load {0} ", hardware.HardwareType);
                            FileLogger.WriteLine("Get GPU Load {0} ", hardware.HardwareType);
                        }

                        foreach (var sensor in hardware.Sensors)
                        {
                            if (bfirstshow == true)
                            {
                                Console.WriteLine("\tGPU Sensor: Type:{0}   Name:{1}  value:{2}", sensor.SensorType, sensor.Name, sensor.Value);
                                FileLogger.WriteLine("\tGPU Sensor: Type:{0}   Name:{1}  value:{2}", sensor.SensorType, sensor.Name, sensor.Value);
                            }
                            if (sensor.Value == null) continue;   // 还没有读数的传感器本次跳过
                            // 获取GPU温度
                            if (sensor.SensorType == SensorType.Temperature)
                            {
                                // gpu_temp takes the GPU Core temperature. With several GPUs, the
                                // last one that has such a sensor wins.
                                if (sensor.Name.Contains("GPU Core"))
                                {
                                    gpu_temp = (int)sensor.Value;
                                    _hardwareStatus.GpuTemperature = gpu_temp;
                                }
                            }
                            // Any GPU fan sensor overwrites gpu_fan, so the last one listed across
                            // all GPUs wins; with no GPU the earlier value is kept.
                            if (sensor.SensorType == SensorType.Fan)
                            {
                                gpu_fan = (int)sensor.Value;
                            }
                            
                            // 获取GPU使用率
                            if (sensor.SensorType == SensorType.Load)
                            {
                                if (sensor.Name.Contains("GPU Core"))
                                {
                                    // The int cast drops the fraction, so 37.8 is stored as 37.
                                    _hardwareStatus.GpuUsage = (int)sensor.Value;
                                }
                            }

                            // 获取GPU功耗
                            if (sensor.SensorType == SensorType.Power)
                            {
                                if (sensor.Name.Contains("GPU Package"))
                                {
                                    _hardwareStatus.GpuPower = (float)sensor.Value;
                                }
                            }

                            // 获取GPU频率
                            if (sensor.SensorType == SensorType.Clock)
                            {
                                if (sensor.Name.Contains("GPU Core"))
                                {
                                    _hardwareStatus.GpuFrequency = (float)sensor.Value;
                                }
                            }
                        }
                    }

                    // 遍历子硬件
                    foreach (var subHardware in hardware.SubHardware)
                    {
                        if (bfirstshow == true)
                        {
                            Console.WriteLine("\tSubhardware: {0}", subHardware.Name);
                            FileLogger.WriteLine("\tSubhardware: {0}", subHardware.Name);
                        }

                        foreach (var sensor in subHardware.Sensors)
                        {
                            if (bfirstshow == true)
                            {
                                Console.WriteLine("\t Sub Sensor: Type:{0}   Name:{1}  value:{2}", sensor.SensorType, sensor.Name, sensor.Value);
                                FileLogger.WriteLine("\t Sub Sensor: Type:{0}   Name:{1}  value:{2}", sensor.SensorType, sensor.Name, sensor.Value);
                            }
                            if (sensor.Value == null) continue;   // 还没有读数的传感器本次跳过

                            // Keeps the highest fan reading from any sub-hardware in Fan0; for
                            // example, fans at 800 and 1150 RPM give 1150.
                            if (sensor.SensorType == SensorType.Fan)
                            {
                                if (sensor.Name.Contains("Fan"))
                                {
                                    int tempfan = (int)sensor.Value;
                                    if (Fan0 < tempfan)
                                    {
                                        Fan0 = tempfan;
                                    }
                                }
                            }
                        }
                    }

                    // 传感器遍历
                    foreach (var sensor in hardware.Sensors)
                    {
                        if (bfirstshow == true)
                        {
                            Console.WriteLine("\tSensor: Type:{0}   Name:{1}  value:{2}", sensor.SensorType, sensor.Name, sensor.Value);
                            FileLogger.WriteLine("\tSensor: Type:{0}   Name:{1}  value:{2}", sensor.SensorType, sensor.Name, sensor.Value);
                        }
                    }
                }

                // Sixteen fresh random bytes on each tick; they are sent in bytes 12 to 27 and
                // also feed the masking of bytes 1 to 8.
                byte[] randomBytes = new byte[16];
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes); // 直接返回byte[]字节序列
                }

                // Cleared here so the dump above happens only on the first tick.
                bfirstshow = false;
                int _temp = cpu_temp;
                if (_temp == 0)
                {
                    _temp = cpu_temp1;
                }
                // When no CPU Fan sensor reported, the highest other fan is sent as the CPU fan.
                if (FanCPU == 0)
                {
                    FanCPU = Fan0;
                }

                // The CPU temperature sent is whatever _hardwareStatus.CpuTemperature holds, and
                // it replaces the value picked just above.
                _temp = _hardwareStatus.CpuTemperature;
                _hardwareStatus.CpuFanSpeed = FanCPU;
                _hardwareStatus.GpuFanSpeed = gpu_fan;

                // With no GPU Core temperature this tick, the CPU temperature is also sent as the
                // GPU temperature; for example, a CPU at 55 gives 55 for both.
                if (_hardwareStatus.GpuTemperature == -1)
                {
                    gpu_temp = _temp;
                }
                _hardwareStatus.GpuTemperature = gpu_temp;
                
                // Each 16-bit value goes low byte first, so a fan at 1200 RPM (0x04B0) gives 0xB0
                // in byte 3 and 0x04 in byte 4.
                hexData[1] = (byte)(_temp & 0xff);
                hexData[2] = (byte)((_temp >> 8) & 0xff);
                hexData[3] = (byte)(FanCPU & 0xff);
                hexData[4] = (byte)((FanCPU >> 8) & 0xff);
                hexData[5] = (byte)(gpu_temp & 0xff);
                hexData[6] = (byte)((gpu_temp >> 8) & 0xff);
                hexData[7] = (byte)(gpu_fan & 0xff);
                hexData[8] = (byte)((gpu_fan >> 8) & 0xff);

                hexData[9] = 0x08;

                DateTime dt = DateTime.Now;
                Console.WriteLine("当前本地时间：" + dt.ToString());

                // The local hour (0 to 23) and minute (0 to 59) each fit in one byte.
                hexData[10] = (byte)dt.Hour;
                hexData[11] = (byte)dt.Minute;
                
                for(int i = 0; i < 16; i ++)
                {
                    // Index 0xc is 12, so the random bytes fill positions 12 to 27.
                    hexData[i+ 0xc] = randomBytes[i];
                }

                // Each nonzero reading byte is XORed with one random byte combined with a fixed
                // constant, and zero bytes stay zero; XORing again with the same random byte and
                // constant restores the reading.
                if(hexData[1] != 0)
                {
                    hexData[1] = (byte)(hexData[1] ^ (randomBytes[5] ^ 0x32));
                }
                if (hexData[2] != 0)
                {
                    hexData[2] = (byte)(hexData[2] ^ (randomBytes[3] ^ 0x4b));
                }
                if (hexData[3] != 0)
                    hexData[3] = (byte)(hexData[3] ^ (randomBytes[6] ^ 0x27));
                if (hexData[4] != 0)
                    hexData[4] = (byte)(hexData[4] ^ (randomBytes[1] ^ 0x01));
                if (hexData[5] != 0)
                    hexData[5] = (byte)(hexData[5] ^ (randomBytes[8] ^ 0x8f));
                if (hexData[6] != 0)
                    hexData[6] = (byte)(hexData[6] ^ (randomBytes[11] ^ 0x3c));
                if (hexData[7] != 0)
                    hexData[7] = (byte)(hexData[7] ^ (randomBytes[9] ^ 0x5d));
                // Byte 8 combines two random bytes instead of a constant.
                if (hexData[8] != 0)
                    hexData[8] = (byte)(hexData[8] ^ (randomBytes[10] ^ randomBytes[11]));

                // 发送HID报告
                bool bret = communicator.SendHexData(hexData);
                // Reflects only whether this tick's send succeeded.
                _hardwareStatus.bConnect = (bret == true) ? 1 : 0;
                // Hands the same shared object to the form, and the worker writes to it again on
                // the next tick.
                _floatingForm.setallInfo(_hardwareStatus);

                // The delay comes after the work, so one tick lasts LoopInterval plus scan and send
                // time.
                await Task.Delay(LoopInterval);
            }

            // Releases hardware access once an exit request has ended the loop.
            computer.Close();
        });

        // Runs only after the sampling task has finished.
        Console.WriteLine("主线程结束！");
    }

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    // 把已运行实例的窗口还原并置前；找不到窗口时什么也不做
    private static void ActivateExistingWindow()
    {
        // Looks for another process with the same name that has a main window, then restores and
        // focuses the first one found.
        Process current = Process.GetCurrentProcess();
        foreach (Process process in Process.GetProcessesByName(current.ProcessName))
        {
            if (process.Id != current.Id && process.MainWindowHandle != IntPtr.Zero)
            {
                ShowWindow(process.MainWindowHandle, 9); // SW_RESTORE
                SetForegroundWindow(process.MainWindowHandle);
                break;
            }
        }
    }

    public static void Main(string[] args)
    {
        bool isFirstRun;
        // isFirstRun is true only when this call created the named mutex, and this thread then
        // owns it.
        _appMutex = new Mutex(true, UniqueMutexName, out isFirstRun);
        if (isFirstRun) // 第一个实例
        {
            Console.WriteLine("Hello, World!");

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // The form must exist before the worker starts, since the worker loop reads
            // _floatingForm on its first pass.
            // 初始化窗口
            _floatingForm = new FloatingForm();

            // 创建线程对象，关联方法
            Thread _worker = new Thread(async () => await WorkerMethodAsync());

            // 启动线程
            _worker.Start();

            AutoStartManager.CheckAutoStart(false);

            // 初始化并运行主窗体，把打开的窗口句柄绑定应用程序上下文
            System.Windows.Forms.Application.Run(_floatingForm);

            // Reached once the form closes and Application.Run returns.
            Console.WriteLine("主线程继续执行...");

            // ReleaseMutex must run on the owning thread; Main's thread took ownership at creation
            // and is the one running here.
            _appMutex.ReleaseMutex();
            _appMutex.Dispose();
        }
        else
        {
            // A second instance only brings the first one's window forward and exits without
            // touching hardware or the device.
            ActivateExistingWindow();
            // 直接退出第二实例（不显示任何提示）
            return;
        }

    }
}
