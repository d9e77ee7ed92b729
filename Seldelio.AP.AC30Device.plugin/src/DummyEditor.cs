using System.Windows.Forms;
using _3S.CoDeSys.DeviceEditor;
using System.Drawing;

namespace Seldelio.AP.AC30Device.plugin
{
    /// <summary>
    /// Placeholder page that replaces disposed pages. It has no icon or name.
    /// </summary>
    public class DummyEditor : IEditorPage
    {
        #region IEditorPage Members

        public Control Control
        {
            // A new empty control is returned on every read.
            get { return new Control();  }
        }

        public Icon Icon
        {
            get { return null; }
        }

        public string PageName
        {
            get { return null; }
        }
        #endregion
    }
}
