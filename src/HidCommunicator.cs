// HID通讯

using System;
using System.Linq;

using HidLibrary;

/// <summary>
/// Finds and opens the matching device anew for each send and closes it afterwards, so a device
/// plugged in later is picked up on the next call.
/// </summary>
internal class HidCommunicator
{
    // 设备VID/PID
    private const int VendorId = 0xAAAA;
    private const int ProductId = 0x5555;

    /// <summary>
    /// 发送数据到指定HID设备
    /// </summary>
    /// <param name="hexData">要发送的字节数据（至少63字节）</param>
    /// <returns>发送是否成功</returns>
    public bool SendHexData(byte[] hexData)
    {
        try
        {
            // 枚举匹配VID/PID的HID设备
            var device = HidDevices.Enumerate(VendorId, ProductId).FirstOrDefault();
            // With several matching devices, only the first one enumerated is used.
            if (device == null)
            {
                // 未找到设备，失败无提示
                return false;
            }
            
            device.OpenDevice();
            if (!device.IsOpen)
            {
                // 设备打开失败
                return false;
            }

            // 构建HID输出报告
            HidReport report = device.CreateReport();
            report.ReportId = 0x01;// Report ID 为01
            // Copies hexData[0..62] into report.Data from its first byte; a hexData shorter than
            // 63 bytes throws here, and the method returns false.
            Array.Copy(hexData, 0, report.Data, 0, 63);
            
            // 发送数据
            bool success = device.WriteReport(report);

            device.CloseDevice();

            return success;
        }
        catch (Exception)
        {
            // 发送失败:
            return false;
        }
    }
}
