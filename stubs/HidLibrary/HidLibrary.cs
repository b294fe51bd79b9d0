// Replacement for the package HidLibrary, which is not served here: only the members that
// HidCommunicator calls. Real devices are found and written through the served package HidSharp.
// The program's own device (VID 0xAAAA, PID 0x5555) can't be attached to these machines, so it has
// a stand-in: when HID_STANDIN_DIR names a folder, a file there named after the VID and PID in hex
// (e.g. AAAA_5555) stands for a plugged-in device, and each written report is appended to it as
// one line of hex, report ID first. No file: no device, as when it is unplugged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HidLibrary
{
    public static class HidDevices
    {
        public static IEnumerable<HidDevice> Enumerate(int vendorId, int productId)
        {
            string folder = Environment.GetEnvironmentVariable("HID_STANDIN_DIR");
            string standIn = folder == null ? null : Path.Combine(folder, string.Format("{0:X4}_{1:X4}", vendorId, productId));
            if (standIn != null && File.Exists(standIn))
            {
                yield return new HidDevice(null, standIn);
            }
            foreach (HidSharp.HidDevice device in HidSharp.DeviceList.Local.GetHidDevices(vendorId, productId))
            {
                yield return new HidDevice(device, null);
            }
        }
    }

    public class HidReport
    {
        public HidReport(int dataLength)
        {
            Data = new byte[dataLength];
        }

        public byte ReportId { get; set; }
        public byte[] Data { get; set; }
    }

    public class HidDevice
    {
        // The stand-in device's output report: 64 bytes, report ID included.
        private const int StandInReportLength = 64;

        private readonly HidSharp.HidDevice _device;
        private readonly string _standInFile;
        private HidSharp.HidStream _stream;

        internal HidDevice(HidSharp.HidDevice device, string standInFile)
        {
            _device = device;
            _standInFile = standInFile;
        }

        public bool IsOpen { get; private set; }

        public void OpenDevice()
        {
            if (_device == null)
            {
                IsOpen = File.Exists(_standInFile);
            }
            else
            {
                IsOpen = _device.TryOpen(out _stream);
            }
        }

        public HidReport CreateReport()
        {
            int length = _device == null ? StandInReportLength : _device.GetMaxOutputReportLength();
            return new HidReport(length - 1);
        }

        public bool WriteReport(HidReport report)
        {
            byte[] bytes = new[] { report.ReportId }.Concat(report.Data).ToArray();
            if (_device == null)
            {
                File.AppendAllText(_standInFile, string.Join(" ", bytes.Select(b => b.ToString("X2"))) + "\n");
            }
            else
            {
                _stream.Write(bytes);
            }
            return true;
        }

        public void CloseDevice()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
            IsOpen = false;
        }
    }
}
