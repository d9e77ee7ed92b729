/*
 * A window that closes when its data context, if it is an IRequestCloseViewModel, raises
 * RequestClose.
 */
using System.Windows;
using Seldelio.Common.Interfaces;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View.Windows
{
    /// <summary>
    /// Edits a drive's name and Ethernet settings; it closes when its view model asks to.
    /// </summary>
    public partial class DctDriveEditCW : Window
    {
        public DctDriveEditCW()
        {
            InitializeComponent();
            DataContextChanged += DctDriveEditCW_DataContextChanged;
        }

        private void DctDriveEditCW_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old view model stops a replaced view model from closing this
            // window.
            if (e.OldValue is IRequestCloseViewModel)
            {
                ((IRequestCloseViewModel)e.OldValue).RequestClose -= ViewModel_RequestClose;
            }
            if (e.NewValue is IRequestCloseViewModel)
            {
                ((IRequestCloseViewModel)e.NewValue).RequestClose += ViewModel_RequestClose;
            }
        }

        private void ViewModel_RequestClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
