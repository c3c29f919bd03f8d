using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Modules.VoModule.ViewModels;


namespace Modules.VoModule.Views
{
    public partial class VoTestView : UserControl
    {
        public VoTestView()
        {
            InitializeComponent();
        }
        public VoTestView(object context)
        {
            this.DataContext = context;
            InitializeComponent();
        }

        /// <summary>
        /// A right-click on a picture hands that picture to the view model, which selects it and
        /// opens its setup popup.
        /// </summary>
        private void PictureRightClick(object sender, RoutedEventArgs e)
        {
            ((VoTestViewModel)DataContext).ShowImageSettingsCommand.Execute(((FrameworkElement)sender).DataContext);
        }

        private void Popup_CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Each close button carries its own popup in Tag, so one handler serves both popups.
            if (sender is FrameworkElement fe)
            {
                if (fe.Tag is Popup pop)
                {
                    pop.IsOpen = false;
                }
            }
        }
    }
}
