using System.Windows;

namespace Seldelio.AP.AC30Device.plugin.View
{
    /// <summary>
    /// Sets the scope's capture mode, trigger, time tick and sampling; each change goes to the
    /// drive through the view model as it is made.
    /// </summary>
    public partial class EditTriggerCW : Window
    {
        public EditTriggerCW()
        {
            InitializeComponent();
        }
    }
}
