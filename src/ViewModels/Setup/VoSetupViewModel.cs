using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings.Vo;
using Common.Interfaces.Setup;
using Modules.VoModule.Views;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using WDM;

namespace Modules.VoModule.ViewModels.Setup
{
    /// <summary>
    /// Camera setup: the main and secondary camera, each one of the cameras found or none.
    /// </summary>
    public class VoSetupViewModel : BaseViewModel, ISetup
    {
        /// <summary>
        /// Stored as the camera name when the user chose no camera, so that no default camera is
        /// preset in its place.
        /// </summary>
        public const string NoneCameraName = "None";

        private readonly VoSettings m_settings;
        private readonly ObservableCollection<string> m_cameraNames = new ObservableCollection<string>();
        private List<WdmDevice.DeviceInfo> m_devices;
        private FrameworkElement m_view;

        public VoSetupViewModel(VoSettings settings)
        {
            m_settings = settings;
            Refresh();
        }

        /// <summary>
        /// Reads the cameras again.
        /// </summary>
        public void Refresh()
        {
            m_devices = WdmDevice.EnumerateDevices() ?? new List<WdmDevice.DeviceInfo>();
            m_cameraNames.Clear();
            m_cameraNames.Add(NoneCameraName);
            foreach (var device in m_devices)
                m_cameraNames.Add(device.Name);
            OnPropertyChanged(nameof(MainCamera));
            OnPropertyChanged(nameof(SecondaryCamera));
        }

        public ObservableCollection<string> CameraNames
        {
            get { return m_cameraNames; }
        }

        public string MainCamera
        {
            get { return m_settings.MainSetting.Name ?? NoneCameraName; }
            set { Choose(m_settings.MainSetting, value); }
        }

        public string SecondaryCamera
        {
            get { return m_settings.SecondarySetting.Name ?? NoneCameraName; }
            set { Choose(m_settings.SecondarySetting, value); }
        }

        private void Choose(CameraSetting setting, string name)
        {
            // The list clears its choice while it is read again; that is not the user's choice.
            if (name == null)
                return;
            setting.Name = name;
            setting.Id = m_devices.FirstOrDefault(d => d.Name == name)?.Id;
        }

        public FrameworkElement View
        {
            get { return m_view ?? (m_view = new VoSetupView { DataContext = this }); }
        }
    }
}
