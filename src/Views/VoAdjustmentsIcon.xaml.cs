/*
 * Loads this control's XAML layout through InitializeComponent when it is constructed.
 */
using System.Windows.Controls;

namespace Modules.VoModule.Views
{
    public partial class VoAdjustmentsIcon : UserControl
    {
        public VoAdjustmentsIcon()
        {
            InitializeComponent();
        }
    }
}
