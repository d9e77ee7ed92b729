using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using _3S.CoDeSys.DeviceEditor;

namespace Seldelio.AP.AC30Device.plugin
{
    /// <summary>
    /// A device editor page that hosts the WPF control of a wrapper in an ElementHost.
    /// </summary>
    public class HostedWpfEditorPage : IEditorPage, IDisposable
    {
        private IWpfUserControlWrapper wrapper;
        private ElementHost elementHost;

        /// <summary>
        /// Raised once the page is disposed.
        /// </summary>
        public event EventHandler Disposed;

        public HostedWpfEditorPage(IWpfUserControlWrapper wrapper)
        {
            this.wrapper = wrapper;
            this.elementHost = new ElementHost();
            this.elementHost.Dock = DockStyle.Fill;
            this.elementHost.Child = wrapper.WpfUserControl;
        }

        #region IEditorPage Members

        public Control Control
        {
            get { return this.elementHost; }
        }

        public Icon Icon
        {
            get { return this.wrapper.Icon; }
        }

        public string PageName
        {
            get { return this.wrapper.PageName; }
        }

        #endregion

        public void Dispose()
        {
            // The editor may have disposed the control already; disposing it again does nothing.
            if (this.elementHost != null)
            {
                this.elementHost.Dispose();
                this.elementHost = null;
            }
            if (this.wrapper != null)
            {
                this.wrapper.Dispose();
            }
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}
