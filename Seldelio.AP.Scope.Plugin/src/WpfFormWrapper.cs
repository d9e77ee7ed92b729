using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using _3S.CoDeSys.DeviceEditor;

namespace Seldelio.AP.Scope.Plugin
{
    /// <summary>
    /// An editor page that shows the WPF user control of a <see cref="WpfUCWrapper"/> in the
    /// host's Windows Forms editor frame, through an ElementHost.
    /// </summary>
    public class WpfFormWrapper : IEditorPage, IDisposable
    {
        private readonly WpfUCWrapper wpfUCWrapper;
        private ElementHost elementHost;

        /// <summary>
        /// Initializes a new instance of <see cref="WpfFormWrapper"/>. A control still shown by an
        /// earlier page is taken over by this one, as WPF lets an element have one parent only.
        /// </summary>
        /// <param name="wpfUCWrapper">The wrapper of the WPF control to show.</param>
        public WpfFormWrapper(WpfUCWrapper wpfUCWrapper)
        {
            this.wpfUCWrapper = wpfUCWrapper;
            System.Windows.Controls.Panel previousParent = wpfUCWrapper.WpfUserControl.Parent as System.Windows.Controls.Panel;
            if (previousParent != null)
            {
                previousParent.Children.Remove(wpfUCWrapper.WpfUserControl);
            }
            this.elementHost = new ElementHost();
            this.elementHost.Dock = DockStyle.Fill;
            this.elementHost.Child = wpfUCWrapper.WpfUserControl;
        }

        /// <summary>
        /// Gets the Windows Forms control that hosts the WPF control.
        /// </summary>
        public Control Control
        {
            get { return this.elementHost; }
        }

        /// <summary>
        /// Gets the icon of the page.
        /// </summary>
        public Icon Icon
        {
            get { return this.wpfUCWrapper.Icon; }
        }

        /// <summary>
        /// Gets the display name of the page.
        /// </summary>
        public string PageName
        {
            get { return this.wpfUCWrapper.PageName; }
        }

        /// <summary>
        /// Releases the host control. The WPF control stays with its wrapper for later pages.
        /// </summary>
        public void Dispose()
        {
            if (this.elementHost != null)
            {
                this.elementHost.Child = null;
                this.elementHost.Dispose();
                this.elementHost = null;
            }
        }
    }
}
