// Stand-in for the suite's native tools wrapper: the device change watcher. Windows device
// notifications are not rebuilt, so it never reports a change; matching device ids is real.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ToolsClr
{
    public class DeviceChangeWatcher : IDisposable
    {
        public class Device
        {
            public string Id { get; set; }
        }

        /// <summary>
        /// (arrived, devices): never raised by the stand-in.
        /// </summary>
        public event Action<bool, IEnumerable<Device>> DeviceChangedEx
        {
            add { }
            remove { }
        }

        public void Start()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// True when both ids name the same USB device (vendor and product), whichever form of id
        /// each has; ids without them must be equal apart from case and separators.
        /// </summary>
        public static bool MatchDevices(string id1, string id2)
        {
            if (string.IsNullOrEmpty(id1) || string.IsNullOrEmpty(id2))
                return false;
            return string.Equals(DeviceKey(id1), DeviceKey(id2), StringComparison.OrdinalIgnoreCase);
        }

        private static string DeviceKey(string id)
        {
            var match = Regex.Match(id, "VID_[0-9A-F]{4}&PID_[0-9A-F]{4}", RegexOptions.IgnoreCase);
            return match.Success ? match.Value : id.Replace('#', '\\');
        }
    }
}
