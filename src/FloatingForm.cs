/*
 * Shows a topmost, auto-sizing tool window with one label for the hardware status and the device
 * connection. setallInfo stores the text in a volatile field and, once the window handle exists,
 * queues ShowInfo onto the UI thread with BeginInvoke. Text stored before that is shown by
 * OnHandleCreated, so an update that arrives before the window appears is not lost. Closing the
 * form sets the flag that isReqExitMain reports.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FloatingBrightnessControl
{
    /// <summary>
    /// 置顶浮窗：显示硬件状态和设备连接状态。工作线程每个周期调用 setallInfo，关闭窗口即请求退出。
    /// </summary>
    public class FloatingForm : Form
    {
        private readonly Label _infoLabel;
        private volatile string _infoText = "正在读取硬件信息...";
        private volatile bool _reqExit = false;

        public FloatingForm()
        {
            Text = "硬件监控";
            TopMost = true;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            _infoLabel = new Label
            {
                AutoSize = true,
                Padding = new Padding(8),
                Font = new Font(FontFamily.GenericSansSerif, 9f),
                Text = _infoText
            };
            Controls.Add(_infoLabel);
        }

        /// <summary>
        /// 更新显示的硬件信息（可在工作线程调用，窗口句柄创建前、关闭后调用也安全）
        /// </summary>
        public void setallInfo(HardwareStatus status)
        {
            // A bConnect of 1 adds the connected line; any other value, 0 included, adds the
            // not-connected line.
            _infoText = status.ToString() + "\n设备：" + (status.bConnect == 1 ? "已连接" : "未连接");
            // The check skips BeginInvoke while there is no handle yet or after disposal, and the
            // catch covers the form closing between the check and the call.
            if (IsHandleCreated && !IsDisposed)
            {
                try
                {
                    BeginInvoke((Action)ShowInfo);
                }
                catch (InvalidOperationException)
                {
                    // 窗口已关闭，忽略
                }
            }
        }

        /// <summary>
        /// 用户关闭窗口后返回 true，工作线程据此结束循环
        /// </summary>
        public bool isReqExitMain()
        {
            return _reqExit;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // 句柄创建前收到的信息在此显示
            ShowInfo();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _reqExit = true;
            base.OnFormClosed(e);
        }

        private void ShowInfo()
        {
            _infoLabel.Text = _infoText;
        }
    }
}
