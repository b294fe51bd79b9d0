using System;
using System.IO;
using System.Windows.Forms;
using AutoStartDemo;
using Microsoft.Win32;
using Xunit;

// HidCommunicator.SendHexData 的失败路径（替身设备：HID_STANDIN_DIR 下的 AAAA_5555 文件；发送成功的路径由 StartTests 覆盖）
public class HidCommunicatorTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "HidStandIn_" + Guid.NewGuid().ToString("N"));

    public HidCommunicatorTests()
    {
        Directory.CreateDirectory(_dir);
        Environment.SetEnvironmentVariable("HID_STANDIN_DIR", _dir);
    }

    public void Dispose()
    {
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void SendHexData_FailsWithoutDeviceOrWithShortBuffer()
    {
        Assert.False(new HidCommunicator().SendHexData(new byte[64]));
        File.WriteAllText(Path.Combine(_dir, "AAAA_5555"), "");
        Assert.False(new HidCommunicator().SendHexData(new byte[62]));
    }
}

public class AutoStartManagerTests
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

    [Fact]
    public void CheckAutoStart_RegistersRunningExecutableWhenMissingOrMoved()
    {
        string name = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
        string expected = "\"" + Application.ExecutablePath + "\"";
        try
        {
            SetRunValue(name, null);
            AutoStartManager.CheckAutoStart(false);
            Assert.Equal(expected, Registry.CurrentUser.OpenSubKey(RunKeyPath).GetValue(name));

            // A differently quoted path under the same name stands for a moved program and must be
            // overwritten with the current path.
            SetRunValue(name, "\"/old/place/" + name + ".exe\"");
            AutoStartManager.CheckAutoStart(false);
            Assert.Equal(expected, Registry.CurrentUser.OpenSubKey(RunKeyPath).GetValue(name));
        }
        finally
        {
            SetRunValue(name, null);
        }
    }

    private static void SetRunValue(string name, string value)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
        {
            if (value == null)
            {
                key.DeleteValue(name, false);
            }
            else
            {
                key.SetValue(name, value);
            }
        }
    }
}
