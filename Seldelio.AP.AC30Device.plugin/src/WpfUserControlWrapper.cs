using System.Drawing;
using System.Windows.Controls;

namespace Seldelio.AP.AC30Device.plugin
{
    /// <summary>
    /// Keeps a WPF user control with the icon, name and identifier of the page that shows it.
    /// </summary>
    public class WpfUserControlWrapper : IWpfUserControlWrapper
    {
        /// <summary>
        /// Initializes a new instance of <see cref="WpfUserControlWrapper"/>.
        /// </summary>
        /// <param name="wpfUserControl">The WPF user control to wrap.</param>
        /// <param name="icon">The page icon.</param>
        /// <param name="pageName">The page display name.</param>
        /// <param name="pageIdentifier">An identifier string for the page.</param>
        /// <param name="hasOnlineMode">Whether the page has an online mode.</param>
        public WpfUserControlWrapper(UserControl wpfUserControl, Icon icon, string pageName, string pageIdentifier, bool hasOnlineMode)
        {
            this.WpfUserControl = wpfUserControl;
            this.Icon = icon;
            this.PageName = pageName;
            this.PageIdentifier = pageIdentifier;
            this.HasOnlineMode = hasOnlineMode;
        }

        public UserControl WpfUserControl { get; private set; }

        public Icon Icon { get; private set; }

        public string PageName { get; private set; }

        public string PageIdentifier { get; private set; }

        public bool HasOnlineMode { get; private set; }

        /// <summary>
        /// Hides or shows the WPF control.
        /// </summary>
        public bool IsHidden
        {
            set
            {
                if (this.WpfUserControl != null)
                {
                    this.WpfUserControl.Visibility = value ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Releases the reference to the WPF user control to allow garbage collection.
        /// </summary>
        public void Dispose()
        {
            this.WpfUserControl = null;
        }
    }
}
