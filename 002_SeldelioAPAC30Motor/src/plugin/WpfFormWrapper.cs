using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using _3S.CoDeSys.DeviceEditor;

namespace Seldelio.AP.AC30Motor.plugin
{
    /// <summary>
    /// A device editor page that shows the WPF control of a <see cref="WpfUCWrapper"/> in an
    /// ElementHost.
    /// </summary>
    public class WpfFormWrapper : IEditorPage, IDisposable
    {
        private readonly WpfUCWrapper wrapper;
        private ElementHost elementHost;

        public WpfFormWrapper(WpfUCWrapper wrapper)
        {
            this.wrapper = wrapper;
            this.elementHost = new ElementHost();
            this.elementHost.Dock = DockStyle.Fill;
            this.elementHost.Child = wrapper.WpfUserControl;
        }

        public Control Control
        {
            get { return elementHost; }
        }

        public Icon Icon
        {
            get { return wrapper.Icon; }
        }

        public string PageName
        {
            get { return wrapper.PageName; }
        }

        /// <summary>
        /// Lets go of the WPF control, which the wrapper keeps for the next page.
        /// </summary>
        public void Dispose()
        {
            if (elementHost != null)
            {
                elementHost.Child = null;
                elementHost.Dispose();
                elementHost = null;
            }
        }
    }
}
