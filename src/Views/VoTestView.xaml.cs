using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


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
        /// Any right-click on a picture opens the same setup popup; the clicked picture is not
        /// passed along.
        /// </summary>
        private void PictureRightClick(object sender, System.Windows.RoutedEventArgs e)
        {
            PictureSetupPopup.IsOpen = true;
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
