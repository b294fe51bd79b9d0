/*
 * Makes sure the current user's Run registry entry starts the running executable. The entry is
 * named after the executable's file name without extension and holds its quoted path. It is
 * written only when it is missing or differs, ignoring case. In either case the outcome is logged
 * and can also be shown in a message box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AutoStartDemo
{
    // 开机自启动管理：在 HKCU\...\Run 下登记本程序
    public static class AutoStartManager
    {
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// 确保本程序已登记为开机自启动：值缺失或指向其他路径（程序已移动）时写入，否则不动
        /// </summary>
        /// <param name="showMessage">是否同时弹窗提示用户</param>
        public static void CheckAutoStart(bool showMessage)
        {
            string exePath = Application.ExecutablePath;
            string appName = Path.GetFileNameWithoutExtension(exePath);
            // The quotes keep a path with spaces as one command, and the comparison below includes
            // them, so an older unquoted value counts as different and is rewritten.
            string value = "\"" + exePath + "\"";
            string message;

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
            {
                string current = key.GetValue(appName) as string;
                if (string.Equals(current, value, StringComparison.OrdinalIgnoreCase))
                {
                    message = "开机自启动已登记：" + value;
                }
                else
                {
                    key.SetValue(appName, value);
                    message = (current == null ? "已添加开机自启动：" : "开机自启动路径已更新：") + value;
                }
            }

            FileLogger.WriteLine(message);
            if (showMessage)
            {
                MessageBox.Show(message, "开机自启动");
            }
        }
    }
}
