using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace Seldelio.AP.AC30Device.plugin
{
    /// <summary>
    /// User Control wrapper interface to show and hide an wpf user control in a winforms UI.
    /// </summary>
    public interface IWpfUserControlWrapper : IDisposable
    {
        /// <summary>
        /// WPF User Control
        /// </summary>
        UserControl WpfUserControl { get; }

        /// <summary>
        /// Icon of the control
        /// </summary>
        Icon Icon { get; }

        /// <summary>
        /// The name of the Page control
        /// </summary>
        string PageName { get; }

        /// <summary>
        /// Name of the page identifier
        /// </summary>
        string PageIdentifier { get; }

        /// <summary>
        /// Gets whether the control has an online mode
        /// </summary>
        bool HasOnlineMode { get; }

        /// <summary>
        /// Hide the display
        /// </summary>
        bool IsHidden { set; }
    }
}
