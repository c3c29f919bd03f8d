/*
 * Hosts the capture controls; the context constructor sets DataContext before InitializeComponent,
 * so bindings start against that context.
 */
using System.Windows.Controls;

namespace Modules.VoModule.Views
{
    public partial class VideoCaptureControl : UserControl
    {
        public VideoCaptureControl()
        {
            InitializeComponent();
        }

        public VideoCaptureControl(object context)
        {
            this.DataContext = context;
            InitializeComponent();
        }
    }
}
