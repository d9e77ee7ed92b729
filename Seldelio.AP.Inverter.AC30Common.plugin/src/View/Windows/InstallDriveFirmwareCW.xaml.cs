using System;
using System.Windows;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View.Windows
{
    /// <summary>
    /// Installs firmware on a drive in boot mode; it closes when its view model reports the end
    /// of the upgrade, and then releases the view model.
    /// </summary>
    public partial class InstallDriveFirmwareCW : Window
    {
        public InstallDriveFirmwareCW()
        {
            InitializeComponent();
            DataContextChanged += InstallDriveFirmwareCW_DataContextChanged;
            Closed += InstallDriveFirmwareCW_Closed;
        }

        private void InstallDriveFirmwareCW_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is InstallDriveFirmwareVM)
            {
                ((InstallDriveFirmwareVM)e.NewValue).CloseWindow += ViewModel_CloseWindow;
            }
        }

        private void ViewModel_CloseWindow(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(Close));
        }

        private void InstallDriveFirmwareCW_Closed(object sender, EventArgs e)
        {
            InstallDriveFirmwareVM vm = DataContext as InstallDriveFirmwareVM;
            if (vm != null)
            {
                vm.CloseWindow -= ViewModel_CloseWindow;
                vm.Dispose();
            }
        }
    }
}
