// Host example: does the suite's part for VoModule. It creates the module through ModuleCreator,
// activates it, shows it in one window and reaches its jobs through buttons.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Common.Data.Vo;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels.Common;
using Modules.VoModule;

namespace VoModuleHost
{
    /// <summary>
    /// Builds the window in a fixed order: module creation and activation come first, then the bar
    /// of buttons read from the view model, then the docked layout; closing the window deactivates
    /// the module.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            var controller = new ModuleController();
            // The session file goes into SuiteProps before the module is created, so it is already
            // there from the module's first moment on.
            SuiteProps.Register<IFileExportImport>(new VoSessionFile());
            // The cast to Module gives access to ViewModel, which IModule lacks; it throws
            // InvalidCastException if the creator returns another kind of module.
            var module = (Module)new ModuleCreator().CreateModule(controller);
            // The suite lists module icons before it activates any module.
            var icon = module.Icon;
            module.Activate();
            var viewModel = module.ViewModel;

            var bar = new WrapPanel();
            bar.Children.Add(icon);
            // Actions come before ExtraActions. Both lists are read only once, here, so an action
            // added to them later gets no button.
            foreach (var action in viewModel.Actions.Concat(viewModel.ExtraActions))
                bar.Children.Add(ActionButton(action));
            // One text button per Commands member, in enum order. Each lambda captures that loop
            // pass's own command, and the bool that ExecuteCommand returns is dropped.
            foreach (Commands command in Enum.GetValues(typeof(Commands)))
                bar.Children.Add(TextButton(command.ToString(), () => viewModel.ExecuteCommand(command)));
            bar.Children.Add(TextButton("Open", viewModel.Open));
            bar.Children.Add(TextButton("Save", viewModel.Save));

            var content = new ContentControl { Content = module.View };
            var setup = new ToggleButton { Content = "Setup" };
            setup.Click += (sender, args) =>
            {
                // IsChecked is a bool?, so comparing it with true treats null, the indeterminate
                // state, as not showing the setup.
                bool isShowingSetup = setup.IsChecked == true;
                content.Content = isShowingSetup ? viewModel.Setup.View : module.View;
                viewModel.IsShowingSetup = isShowingSetup;
            };
            bar.Children.Add(setup);

            var panel = new DockPanel();
            // A DockPanel gives its last child the remaining space (LastChildFill is true by
            // default), so the content is added after the top bar and the bottom tool controls.
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            DockPanel.SetDock(viewModel.ToolControls, Dock.Bottom);
            panel.Children.Add(viewModel.ToolControls);
            panel.Children.Add(content);

            var window = new Window { Title = "VoModule host example", Content = panel, Width = 1000, Height = 700 };
            // Closed fires before Run returns, so the module is deactivated before the program
            // ends.
            window.Closed += (sender, args) => module.Deactivate();
            application.Run(window);
        }

        /// <summary>
        /// Turns a plain Action into a Click handler; the sender and the event arguments are
        /// ignored.
        /// </summary>
        private static Button TextButton(string text, Action click)
        {
            var button = new Button { Content = text, Margin = new Thickness(2) };
            button.Click += (sender, args) => click();
            return button;
        }

        private static Button ActionButton(BaseAction action)
        {
            // With Command set, a Button is enabled only while CanExecute is true, and an
            // IsEnabled binding can only narrow that further.
            var button = new Button { Content = action.Icon, Command = action.Command, ToolTip = action.Name, Margin = new Thickness(2) };
            if (action.IsEnabled != null)
                button.SetBinding(UIElement.IsEnabledProperty, action.IsEnabled);
            if (action.IsVisible != null)
            {
                // BooleanToVisibilityConverter maps true to Visible and false to Collapsed. It is
                // set on the action's own Binding object, so the action keeps it.
                action.IsVisible.Converter = new BooleanToVisibilityConverter();
                button.SetBinding(UIElement.VisibilityProperty, action.IsVisible);
            }
            return button;
        }
    }
}
