/*
 * Creates its view model on the first Activate and reuses it afterwards, so ViewModel and View
 * stay null until then and Deactivate does nothing before it. The icon is bound to the view
 * model's selected test, which the view model sets in its constructor. Availability is reported as
 * true unconditionally.
 */
using Modules.BaseModule;
using System.Windows;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.VoModule.Views;
using Modules.VoModule.ViewModels;
using Modules.BaseModule.ViewModels;

namespace Modules.VoModule
{
    public class VoModule : Module
    {
        private VoModuleViewModel m_viewModel;
        private FrameworkElement m_icon = null;

        public VoModule(IModuleController moduleController)
            : base(moduleController, ModuleId.Vo)
        {
        }


        public override BaseModuleViewModel ViewModel
        {
            get { return m_viewModel; }
        }

        public override FrameworkElement Icon
        {
            get 
            {
                // Built once and cached; if that is before Activate, Activate sets its DataContext.
                return m_icon ?? (m_icon = new VoDynamicIcon
                {
                    DataContext = m_viewModel?.SelectedTest
                });
            }
        }

        public override FrameworkElement View
        {
            get { return m_viewModel?.View; }
        }

        public override bool IsAvailable
        {
            get
            {
                return true;
            }
        }

        public override void Activate()
        {
            // Only the first activation builds the view model; later ones just forward to it.
            if (m_viewModel == null)
            {
                m_viewModel = new VoModuleViewModel(this);
                if (m_icon != null)
                {
                    m_icon.DataContext = m_viewModel.SelectedTest;
                }
            }
            m_viewModel.Activate();
        }

        public override void Deactivate()
        {
            m_viewModel?.Deactivate();
        }
    }
}
