/*
 * A WPF dialog that closes either from its OK or Cancel button, which set DialogResult to true or
 * false, or when its DataContext implements IRequestCloseViewModel and raises RequestClose.
 */
using System.Windows;
using System.Windows.Controls;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.DeviceObject;
using Seldelio.Common.Interfaces;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View
{
    public partial class HarwareMismatchDialog : Window
    {
        #region Constructor

        public HarwareMismatchDialog()
        {
            this.InitializeComponent();
            // The view model is hooked on Loaded, so a DataContext assigned after construction is
            // still picked up.
            this.Loaded += new RoutedEventHandler(this.HarwareMismatchDialog_Loaded);
        }

        #endregion

        #region UI Event Handlers

        private void HarwareMismatchDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is IRequestCloseViewModel)
            {
                ((IRequestCloseViewModel)this.DataContext).RequestClose += new RoutedEventHandler(this.HarwareMismatchDialog_RequestClose);
            }
        }

        private void HarwareMismatchDialog_RequestClose(object sender, RoutedEventArgs e)
        {
            // This handler does not set DialogResult itself.
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        #endregion
    }
}
