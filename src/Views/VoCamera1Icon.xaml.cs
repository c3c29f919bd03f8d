/*
 * Camera icon control with no code beyond loading its XAML.
 */
using System.Windows.Controls;

namespace Modules.VoModule.Views
{
    public partial class VoCamera1Icon : UserControl
    {
        public VoCamera1Icon()
        {
            InitializeComponent();
        }
    }
}
