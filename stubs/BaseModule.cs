// Stand-in for the suite's module framework: the module and view model base classes, module
// actions and the ear side controller.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule
{
    public abstract class Module : IModule
    {
        protected Module(IModuleController moduleController, ModuleId id)
        {
            ModuleController = moduleController;
            Id = id;
        }

        public IModuleController ModuleController { get; }

        public ModuleId Id { get; }

        public abstract BaseModuleViewModel ViewModel { get; }
        public abstract FrameworkElement Icon { get; }
        public abstract FrameworkElement View { get; }
        public abstract bool IsAvailable { get; }
        public abstract void Activate();
        public abstract void Deactivate();
    }
}

namespace Modules.BaseModule.ViewModels
{
    public abstract class BaseModuleViewModel : BaseViewModel
    {
        private readonly Module m_module;
        protected readonly IModuleController m_moduleController;
        protected readonly List<BaseAction> m_actions = new List<BaseAction>();
        protected readonly List<BaseAction> m_extraActions = new List<BaseAction>();
        protected FrameworkElement m_toolControls;
        private bool m_isShowingSetup;

        protected BaseModuleViewModel(Module module)
        {
            m_module = module;
            m_moduleController = module.ModuleController;
        }

        public IModuleController ModuleController
        {
            get { return m_moduleController; }
        }

        public BaseTestViewModel SelectedTest { get; protected set; }

        public IReadOnlyList<BaseAction> Actions
        {
            get { return m_actions; }
        }

        public IReadOnlyList<BaseAction> ExtraActions
        {
            get { return m_extraActions; }
        }

        public FrameworkElement ToolControls
        {
            get { return m_toolControls; }
        }

        /// <summary>
        /// The ear side shared by the suite's modules.
        /// </summary>
        public virtual IEarsideController EarsideController
        {
            get { return m_moduleController.EarsideController; }
        }

        public Earside Earside
        {
            get { return EarsideController.Earside; }
            set
            {
                EarsideController.Earside = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The module's left and right sessions, at Earside.Index(); a missing one is made and
        /// added to the controller's sessions.
        /// </summary>
        public ISession[] Session
        {
            get { return new[] { GetSession(Earside.Left), GetSession(Earside.Right) }; }
        }

        private ISession GetSession(Earside earside)
        {
            var session = m_moduleController.Sessions.FirstOrDefault(s => s.ModuleId == m_module.Id && s.Earside == earside);
            if (session == null)
            {
                session = new ModuleSession(m_module.Id, earside);
                m_moduleController.Sessions.Add(session);
            }
            return session;
        }

        public IEnumerable<ISession> GetSessionBasedOnTestsShown()
        {
            return Session;
        }

        public bool IsShowingSetup
        {
            get { return m_isShowingSetup; }
            set { SetProperty(value, ref m_isShowingSetup); }
        }

        public FrameworkElement View
        {
            get { return SelectedTest?.View; }
        }

        public ISetup Setup
        {
            get { return SelectedTest?.Setup; }
        }

        public virtual void Activate()
        {
            SelectedTest?.Activate();
        }

        /// <summary>
        /// Keeps the test's data, so that it is there again on the next Activate.
        /// </summary>
        public virtual void Deactivate()
        {
            SelectedTest?.Deactivate(false);
        }

        public void Save()
        {
            SaveToFile();
        }

        public void Open()
        {
            OpenFromFile();
        }

        public bool ExecuteCommand(Commands command)
        {
            return CommandExecuter(command);
        }

        protected abstract void SaveToFile();

        protected abstract void OpenFromFile();

        /// <summary>
        /// Returns true when the command was handled.
        /// </summary>
        protected virtual bool CommandExecuter(Commands command)
        {
            return SelectedTest != null && SelectedTest.CommandExecuter(command);
        }

        private class ModuleSession : List<IDataSet>, ISession
        {
            public ModuleSession(ModuleId moduleId, Earside earside)
            {
                ModuleId = moduleId;
                Earside = earside;
            }

            public ModuleId ModuleId { get; }

            public Earside Earside { get; }
        }
    }

    public abstract class BaseTestViewModel : BaseViewModel
    {
        protected readonly IModuleController m_moduleController;
        private FrameworkElement m_view;
        private ISetup m_setup;

        protected BaseTestViewModel(IModuleController moduleController, TestId testId)
        {
            m_moduleController = moduleController;
            TestId = testId;
        }

        public TestId TestId { get; }

        public IModuleController ModuleController
        {
            get { return m_moduleController; }
        }

        public Configuration Configuration
        {
            get { return m_moduleController.Configuration; }
        }

        public virtual IEarsideController EarsideController
        {
            get { return m_moduleController.EarsideController; }
        }

        public virtual Earside Earside
        {
            get { return EarsideController.Earside; }
            set { EarsideController.Earside = value; }
        }

        public FrameworkElement View
        {
            get { return m_view ?? (m_view = GenerateView()); }
        }

        public ISetup Setup
        {
            get { return m_setup ?? (m_setup = GenerateSetup()); }
        }

        public abstract bool CanClearData { get; }

        public abstract void ClearData();

        /// <summary>
        /// Takes the test's data set from the session, adding one where it has none.
        /// </summary>
        public abstract void UpdateDataSet(ISession session);

        /// <summary>
        /// Returns true when the command was handled.
        /// </summary>
        public virtual bool CommandExecuter(Commands command)
        {
            return false;
        }

        protected abstract FrameworkElement GenerateView();

        protected abstract ISetup GenerateSetup();

        public virtual void Activate(bool loadDefaults = true)
        {
        }

        /// <param name="resetTest">True: the test's data is cleared.</param>
        public virtual void Deactivate(bool resetTest)
        {
            if (resetTest)
                ClearData();
        }
    }
}

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>
    /// A button the host shows for a module; a null binding leaves the button enabled or visible.
    /// </summary>
    public class BaseAction
    {
        public BaseAction(string name, ICommand command, FrameworkElement icon, Binding isEnabled, Binding isVisible)
        {
            Name = name;
            Command = command;
            Icon = icon;
            IsEnabled = isEnabled;
            IsVisible = isVisible;
        }

        public string Name { get; }
        public ICommand Command { get; }
        public FrameworkElement Icon { get; }
        public Binding IsEnabled { get; }
        public Binding IsVisible { get; }
    }
}

namespace Common.SelviTixUiElements.Module.ViewModels.Common
{
    public class EarsideController : IEarsideController
    {
        private readonly IBaseEarsideController m_parent;
        private Earside m_earside;

        /// <param name="parent">Takes every change of side as well; may be null.</param>
        public EarsideController(IBaseEarsideController parent, Earside earside)
        {
            m_parent = parent;
            m_earside = earside;
        }

        public Earside Earside
        {
            get { return m_earside; }
            set
            {
                m_earside = value;
                if (m_parent != null)
                    m_parent.Earside = value;
            }
        }
    }
}
