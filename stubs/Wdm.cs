// Stand-in for the camera driver wrapper (WDM video capture): no driver or device is used. It
// finds two stand-in cameras, gives plain pictures, and leaves an empty file for a recording.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brushes = System.Windows.Media.Brushes;

namespace WDM
{
    public class WdmDevice : IDisposable
    {
        public enum Status
        {
            Closed,
            MessageBox,
            CaptureLeft,
            CaptureLeftEx,
            CaptureRight,
            IsCapturingLeft,
            IsCapturingRight,
            Captured,
            CapturedLeft,
            CapturedRight
        }

        public enum PropPages
        {
            Source,
            Format,
            Adjustment,
            Setup
        }

        public enum VideoQuality
        {
            Low,
            Normal,
            High
        }

        public class DeviceInfo
        {
            public string Name { get; set; }
            public string Id { get; set; }
        }

        private DeviceInfo m_device;
        private bool m_isStarted;

        public event Action<WdmDevice, Status, string> EStatusEvent;

        public static List<DeviceInfo> EnumerateDevices()
        {
            return new List<DeviceInfo>
            {
                new DeviceInfo { Name = "Stand-in camera 1", Id = @"USB\VID_0000&PID_0001\1" },
                new DeviceInfo { Name = "Stand-in camera 2", Id = @"USB\VID_0000&PID_0002\1" }
            };
        }

        /// <summary>
        /// Opens the stand-in camera of that name; the host window, company and key are not used.
        /// </summary>
        public bool Open(string name, string id, WdmHwndHost host, string companyName, string key)
        {
            m_device = EnumerateDevices().FirstOrDefault(d => d.Name == name);
            return m_device != null;
        }

        public bool IsValid()
        {
            return m_device != null;
        }

        public string GetId()
        {
            return m_device?.Id;
        }

        public bool Start()
        {
            m_isStarted = IsValid();
            return m_isStarted;
        }

        public void Stop()
        {
            m_isStarted = false;
        }

        public bool IsStarted()
        {
            return m_isStarted;
        }

        /// <summary>
        /// A plain grey picture of the camera's frame size.
        /// </summary>
        public Bitmap Capture()
        {
            if (!IsValid())
                return null;
            var bitmap = new Bitmap(640, 480);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Gray);
            }
            return bitmap;
        }

        public bool HaveProperties(PropPages page)
        {
            return IsValid();
        }

        public void ShowProperties(PropPages page)
        {
            MessageBox.Show($"{m_device?.Name}: the stand-in camera has no {page} settings.");
        }

        public bool StartCaptureVideo(string path, VideoQuality quality, bool withAudio)
        {
            if (!IsValid())
                return false;
            File.WriteAllBytes(path, new byte[0]);
            return true;
        }

        public void StopCaptureVideo()
        {
        }

        public void Close()
        {
            m_device = null;
            m_isStarted = false;
            EStatusEvent?.Invoke(this, Status.Closed, string.Empty);
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// Where the driver's video window goes: a black area put into the placeholder, which tells
    /// when it is shown and taken away.
    /// </summary>
    public class WdmHwndHost : Border
    {
        /// <summary>
        /// (created, hWnd, hParentWnd); the stand-in has no window handles.
        /// </summary>
        public event Action<bool, IntPtr, IntPtr> EWindowCreated;

        public WdmHwndHost(Border placeholder)
        {
            Background = Brushes.Black;
            placeholder.Child = this;
            Loaded += (sender, args) => EWindowCreated?.Invoke(true, IntPtr.Zero, IntPtr.Zero);
            Unloaded += (sender, args) => EWindowCreated?.Invoke(false, IntPtr.Zero, IntPtr.Zero);
        }

        public bool IsValid()
        {
            return IsLoaded;
        }
    }
}
