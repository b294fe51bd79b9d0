/*
 * Writes timestamped text lines to HardwareLog.txt beside the executable and, by default, echoes
 * them to the console. The static constructor runs once before the class is first used, empties
 * the file and writes a start banner, so each process run starts a fresh log. File appends are
 * serialized by one lock, and a failed append is reported on the console instead of being thrown
 * to the caller.
 */
using System;
using System.IO;
using System.Text;

// 全局日志工具类（放在全局命名空间，无需额外引用）
public static class FileLogger
{
    // 日志文件路径（默认程序运行目录下的HardwareLog.txt）
    private static readonly string _logFilePath;
    // 线程安全锁
    private static readonly object _lockObj = new object();

    // 静态构造：初始化日志路径并清空旧日志
    static FileLogger()
    {
        // 日志文件路径（程序运行目录/HardwareLog.txt）
        _logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HardwareLog.txt");
        
        // 确保日志目录存在（不存在则创建）
        string logDir = Path.GetDirectoryName(_logFilePath);
        if (!Directory.Exists(logDir))
        {
            Directory.CreateDirectory(logDir);
        }
        
        // 清空历史日志（新开一次程序）
        File.WriteAllText(_logFilePath, string.Empty, Encoding.UTF8);
        // 写入程序启动标记
        WriteLine($"===== 程序启动 [{DateTime.Now:yyyy-MM-dd HH:mm:ss}] =====");
    }

    /// <summary>
    /// 写入日志（同时输出到文件和控制台）
    /// </summary>
    /// <param name="message">日志内容</param>
    /// <param name="isConsoleOutput">是否同时打印到控制台</param>
    /// <param name="appendTime">是否自动添加时间戳</param>
    public static void WriteLine(string message, bool isConsoleOutput = true, bool appendTime = true)
    {
        // 拼接时间戳
        string logContent = appendTime 
            ? $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {message}"
            : message;

        // 线程安全写入文件
        lock (_lockObj)
        {
            try
            {
                // 追加写入日志（UTF8支持中文）
                File.AppendAllText(_logFilePath, logContent + Environment.NewLine, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // 日志写入失败不影响主程序，仅控制台提示
                Console.WriteLine($"【日志写入失败】：{ex.Message}");
            }
        }

        // 控制台输出
        if (isConsoleOutput)
        {
            // Console output happens outside the lock, so with several callers the console order
            // can differ from the file order.
            Console.WriteLine(logContent);
        }
    }

    /// <summary>
    /// 兼容格式化输出（如Console.WriteLine(format, args)）
    /// </summary>
    public static void WriteLine(string format, params object[] args)
    {
        // A format with unmatched braces makes string.Format throw here, and this overload does
        // not catch it.
        string message = string.Format(format, args);
        // A lone string argument binds to the overload above in its normal form rather than to
        // this params overload, so this call does not recurse.
        WriteLine(message);
    }

    /// <summary>
    /// 获取日志文件路径（方便外部查看）
    /// </summary>
    public static string GetLogFilePath()
    {
        return _logFilePath;
    }
}
