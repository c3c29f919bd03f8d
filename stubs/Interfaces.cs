// Stand-in for the suite's interface library: the module, controller, session, data set, file
// export and setup contracts that VoModule uses.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace Common.Interfaces.ModuleInterface
{
    public interface IModule
    {
        FrameworkElement Icon { get; }
        FrameworkElement View { get; }
        bool IsAvailable { get; }
        void Activate();
        void Deactivate();
    }

    public interface IModuleCreator
    {
        IModule CreateModule(IModuleController moduleController);
    }

    /// <summary>
    /// What the suite hands a module: its settings, the open sessions, and its shared helpers.
    /// </summary>
    public interface IModuleController
    {
        SettingsManager SettingsManager { get; }
        ObservableCollection<ISession> Sessions { get; }
        KeyboardOverrider KeyboardOverrider { get; }
        DialogHelper DialogHelper { get; }
        IEarsideController EarsideController { get; }
        Configuration Configuration { get; }
    }

    public interface IBaseEarsideController
    {
        Earside Earside { get; set; }
    }

    public interface IEarsideController : IBaseEarsideController
    {
    }
}

namespace Common.Interfaces.Data
{
    /// <summary>
    /// One module's data for one ear side: a data set for each test.
    /// </summary>
    public interface ISession : IEnumerable<IDataSet>
    {
        ModuleId ModuleId { get; }
        Earside Earside { get; }
        void Add(IDataSet dataSet);
    }

    /// <summary>
    /// The suite's session file; the host registers one with SuiteProps (the host example: VoSessionFile).
    /// </summary>
    public interface IFileExportImport
    {
        string DefaultExtension { get; }
        string DefaultFilter { get; }

        /// <param name="tests">The tests whose data sets are written; null writes all.</param>
        void Save(string fileName, IEnumerable<ISession> sessions, IEnumerable<TestId> tests);

        void Load(string fileName, IEnumerable<ISession> sessions);
    }
}

namespace Common.Data.Common
{
    public interface IDataSet
    {
        TestId TestId { get; }
    }
}

namespace Common.Interfaces.Setup
{
    /// <summary>
    /// A test's setup page, shown by the host in place of the module's view.
    /// </summary>
    public interface ISetup
    {
        FrameworkElement View { get; }
    }
}
