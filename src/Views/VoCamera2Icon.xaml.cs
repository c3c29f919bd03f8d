/*
 * Second camera icon; its code only loads the XAML.
 */
using System.Windows.Controls;

namespace Modules.VoModule.Views
{
    public partial class VoCamera2Icon : UserControl
    {
        public VoCamera2Icon()
        {
            InitializeComponent();
        }
    }
}
