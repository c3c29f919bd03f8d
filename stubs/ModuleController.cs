// Stand-in for the suite's host side of a module: the module controller and the helpers it hands
// out (settings, keyboard shortcuts, dialogs, configuration). The host example creates one.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SelviTixUiElements.Module.ViewModels.Common;

namespace Common.SuiteTools
{
    public class ModuleController : IModuleController
    {
        public ModuleController()
        {
            SuiteProps.Register(DialogHelper);
        }

        public SettingsManager SettingsManager { get; } = new SettingsManager();

        public ObservableCollection<ISession> Sessions { get; } = new ObservableCollection<ISession>();

        public KeyboardOverrider KeyboardOverrider { get; } = new KeyboardOverrider();

        public DialogHelper DialogHelper { get; } = new DialogHelper();

        /// <summary>
        /// The ear side shared by all modules.
        /// </summary>
        public IEarsideController EarsideController { get; } = new EarsideController(null, Earside.Undefined);

        public Configuration Configuration { get; } = new Configuration();
    }

    /// <summary>
    /// Keeps one settings object of each type for the session; nothing is written to disk.
    /// </summary>
    public class SettingsManager
    {
        private readonly Dictionary<Type, object> m_settings = new Dictionary<Type, object>();

        public T GetSetting<T>() where T : new()
        {
            object setting;
            if (!m_settings.TryGetValue(typeof(T), out setting))
                m_settings[typeof(T)] = setting = new T();
            return (T)setting;
        }
    }

    /// <summary>
    /// Disable is true while a module needs the keyboard for itself.
    /// </summary>
    public class KeyboardOverrider
    {
        public bool Disable { get; set; }
    }

    public class DialogHelper
    {
        /// <summary>
        /// True while a dialog or message box is showing, false when it is gone.
        /// </summary>
        public event Action<bool> IsShowingDialogOrMessageBoxChanged;

        public void ShowMessageBox(string text, string caption, MessageBoxImage icon)
        {
            IsShowingDialogOrMessageBoxChanged?.Invoke(true);
            try
            {
                MessageBox.Show(text, caption, MessageBoxButton.OK, icon);
            }
            finally
            {
                IsShowingDialogOrMessageBoxChanged?.Invoke(false);
            }
        }
    }

    public class Configuration
    {
        public string CompanyName { get; set; } = string.Empty;

        /// <summary>
        /// The host's key, handed on to the camera driver; the host example has none.
        /// </summary>
        public string DataKey { get; set; } = string.Empty;

        /// <summary>
        /// Folder of the suite's protected settings files, such as WDM.dat.
        /// </summary>
        public string ProtectedSettingsPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
    }
}
