namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Seldelio.Common.Localisation;

    /// <summary>
    /// Interaction logic for Popup.xaml.
    /// </summary>
    public partial class Popup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Popup"/> class.
        /// Constructor for Query Message Used for seeing information.
        /// </summary>
        /// <param name="message">Message that is displayed in the window.</param>
        public Popup(string message, bool hideOkButton = false)
        {
            this.InitializeComponent();

            // The message is shown as the window title.
            Title = message;
            Loaded += new RoutedEventHandler(this.PopupCW_Loaded);

            KeyDown += new KeyEventHandler(this.Popup_KeyDown);

            if (hideOkButton)
            {
                OKButton.Visibility = Visibility.Collapsed;
                // With OK hidden, the cancel button turns into a plain close button and still
                // gives a false result.
                CancelButton.Content = Strings.Close;
            }
        }

        private void PopupCW_Loaded(object sender, RoutedEventArgs e)
        {
            // The subscription is made on Loaded, so a DataContext assigned after loading is never
            // listened to.
            if (this.DataContext is Seldelio.Common.Interfaces.IRequestCloseViewModel)
            {
                ((Seldelio.Common.Interfaces.IRequestCloseViewModel)this.DataContext).RequestClose += new System.Windows.RoutedEventHandler(PopupCW_CloseWindow);
            }
        }

        private void PopupCW_CloseWindow(object sender, EventArgs e)
        {
            ((Seldelio.Common.Interfaces.IRequestCloseViewModel)this.DataContext).RequestClose -= new System.Windows.RoutedEventHandler(PopupCW_CloseWindow);
            CloseWindow();
        }

        /// <summary>
        /// Closes the window on Escape and confirms it on Return.
        /// </summary>
        /// <param name="sender">Sender is the sender of the KeyDown event.</param>
        /// <param name="e">eventArgs is the details of the KeyDown event.</param>
        private void Popup_KeyDown(object sender, KeyEventArgs e)
        {
#pragma warning disable SA1118
            if (e.Key == Key.Escape)
            {
                CloseWindow();
                e.Handled = true;
            }

            if (e.Key == Key.Return)
            {
                try
                {
                    // Setting DialogResult throws when the window was not opened with ShowDialog,
                    // and the empty catch ignores that, so the window stays open.
                    DialogResult = true;
                }
                catch
                {
                }

                // Enter is marked handled even when the result could not be set, so it does not
                // reach other controls.
                e.Handled = true;
            }
#pragma warning restore SA1118
        }

        /// <summary>
        /// Handles the OK button click.
        /// </summary>
        /// <param name="sender">Sender is the button send to method (so that we know which button called the method).</param>
        /// <param name="e">Routed Event Args.</param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
            }
            catch
            {
            }

            e.Handled = true;
        }

        /// <summary>
        /// Handles the cancel button click.
        /// </summary>
        /// <param name="sender">Sender is the button send to method (so that we know which button called the method).</param>
        /// <param name="e">Routed Event Args.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
            e.Handled = true;
        }

        private void CloseWindow()
        {
            try
            {
                // Setting DialogResult closes a modal dialog with a false result, but a window
                // shown without ShowDialog throws here, which is ignored, and it stays open.
                DialogResult = false;
            }
            catch
            {
            }
        }
    }
}
