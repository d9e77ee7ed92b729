using System;
using System.Windows.Controls;


namespace Seldelio.AP.Scope.Plugin
{
    /// <summary>
    /// A lightweight wrapper that keeps reference to a WPF UserControl and its metadata.
    /// </summary>
    public class WpfUCWrapper : IDisposable
    {
        /// <summary>
        /// Gets the underlying WPF user control instance.
        /// </summary>
        public System.Windows.Controls.UserControl WpfUserControl { get; private set; }
        
        /// <summary>
        /// Gets the icon image for this page.
        /// </summary>
        public System.Drawing.Icon Icon { get; }
        
        /// <summary>
        /// Gets the display name of the page.
        /// </summary>
        public string PageName { get; }
        
        /// <summary>
        /// Gets the identifier for this WPF page.
        /// </summary>
        public string PageIdentifier { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="WpfUCWrapper"/>.
        /// </summary>
        /// <param name="wpfUserControl">The WPF user control to wrap.</param>
        /// <param name="icon">The page icon.</param>
        /// <param name="pageName">The page display name.</param>
        /// <param name="pageIdentifier">An identifier string for the page.</param>
        public WpfUCWrapper(System.Windows.Controls.UserControl wpfUserControl, System.Drawing.Icon icon, System.String pageName, System.String pageIdentifier)
        {
            // No argument is checked, so each value, null included, is kept exactly as passed.
            this.WpfUserControl = wpfUserControl;
            this.Icon = icon;
            // The name, icon and identifier stay readable after Dispose; only the control
            // reference is cleared.
            this.PageName = pageName;
            this.PageIdentifier = pageIdentifier;
        }

        /// <summary>
        /// Releases the reference to the WPF user control to allow garbage collection.
        /// </summary>
        public void Dispose()
        {
            // Release reference to wpf user control to allow for garbage collection.
            WpfUserControl = null;
        }
    }
}
