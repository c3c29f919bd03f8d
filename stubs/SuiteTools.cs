// Stand-in for the suite's tool library: service lookup, message boxes, wait cursor, logging,
// keyboard state, INI reading and picture conversions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Image = System.Windows.Controls.Image;

namespace Common.SuiteTools
{
    public static class SuiteProps
    {
        private static readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        /// <summary>
        /// The host's part: makes a service of the suite available to the modules.
        /// </summary>
        public static void Register<T>(T service)
        {
            m_services[typeof(T)] = service;
        }

        public static T Resolve<T>()
        {
            object service;
            if (!m_services.TryGetValue(typeof(T), out service))
                throw new InvalidOperationException($"No {typeof(T).Name} is registered.");
            return (T)service;
        }

        public static void ErrorMessageBox(string text)
        {
            Resolve<DialogHelper>().ShowMessageBox(text, "Error", MessageBoxImage.Error);
        }

        public static void WarningMessageBox(string text)
        {
            Resolve<DialogHelper>().ShowMessageBox(text, "Warning", MessageBoxImage.Warning);
        }

        /// <summary>
        /// The enum value's name as words, for example "Loaded From Disk".
        /// </summary>
        public static string ResourceEnumString(Enum value, bool lowerCase)
        {
            var text = Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
            return lowerCase ? text.ToLowerInvariant() : text;
        }

        /// <summary>
        /// Shows the wait cursor until the application is idle again.
        /// </summary>
        public static void StartWaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => Mouse.OverrideCursor = null), DispatcherPriority.ApplicationIdle);
        }
    }

    /// <summary>
    /// Shows the wait cursor until disposed.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor m_previous = Mouse.OverrideCursor;

        public WaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = m_previous;
        }
    }

    public static class ErrorLogger
    {
        public static void LogWithTime(string source, string text)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {source}: {text}");
        }
    }

    public static class KeyboardHelper
    {
        public static bool IsCtrlDown
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) != 0; }
        }
    }

    /// <summary>
    /// Reads values from an INI file's text; a missing file or key gives the default.
    /// </summary>
    public class IniFile
    {
        private readonly string m_path;

        public IniFile(string path)
        {
            m_path = path;
        }

        public string ReadString(string section, string key, string defaultValue)
        {
            if (!File.Exists(m_path))
                return defaultValue;
            string currentSection = null;
            foreach (var line in File.ReadLines(m_path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if ((equals > 0) && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return defaultValue;
        }
    }

    public static class ImageExtensions
    {
        public static Image BitmapToControlImage(this Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var source = new BitmapImage();
                source.BeginInit();
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.StreamSource = stream;
                source.EndInit();
                source.Freeze();
                return new Image { Source = source };
            }
        }

        public static Bitmap BitmapSourceToBitmap(this BitmapSource source)
        {
            using (var stream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                stream.Position = 0;
                // Copied, since a Bitmap read from a stream needs the stream for its whole life.
                using (var bitmap = new Bitmap(stream))
                {
                    return new Bitmap(bitmap);
                }
            }
        }

        /// <param name="quality">JPEG quality, 0 to 100.</param>
        public static void SaveAsJpeq(this Bitmap bitmap, string path, long quality)
        {
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                bitmap.Save(path, codec, parameters);
            }
        }
    }
}
