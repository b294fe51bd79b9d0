/*
 * Exercises FloatingForm on the test thread, pumping messages with Application.DoEvents so that
 * the BeginInvoke queued by setallInfo runs before the label is read. It also checks that Main
 * returns without opening any form while the named mutex is already held by the test.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FloatingBrightnessControl;
using Xunit;

// 窗口相关测试放在同一个类中，依次运行
public class WindowTests
{
    [Fact]
    public void FloatingForm_ShowsStatusAndRequestsExitWhenClosed()
    {
        var form = new FloatingForm();
        form.Show();
        Label label = form.Controls.OfType<Label>().Single();
        var status = new HardwareStatus { CpuTemperature = 61, CpuFanSpeed = 1250, GpuTemperature = 48, DdrUsage = 40.5f, bConnect = 1 };

        form.setallInfo(status);
        Application.DoEvents();
        Assert.Equal(status.ToString() + "\n设备：已连接", label.Text);

        status.bConnect = 0;
        form.setallInfo(status);
        Application.DoEvents();
        Assert.EndsWith("设备：未连接", label.Text);

        Assert.False(form.isReqExitMain());
        form.Close();
        Assert.True(form.isReqExitMain());
        // Updating a closed form must not throw.
        form.setallInfo(status);
    }

    [Fact]
    public void Main_WhileMutexHeld_ReturnsWithoutWindow()
    {
        using (var mutex = new Mutex(true, "SingleWellaTec_6F25B481-8E7E-4F3D-8868-78BFF074E789"))
        {
            Task run = Task.Run(() => Program.Main(new string[0]));
            // Main has to return within ten seconds while the mutex is held.
            Assert.True(run.Wait(10000));
            Assert.Empty(Application.OpenForms);
            mutex.ReleaseMutex();
        }
    }
}
