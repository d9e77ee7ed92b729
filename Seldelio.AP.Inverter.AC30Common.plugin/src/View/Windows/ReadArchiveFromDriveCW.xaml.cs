using System;
using System.Windows;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View.Windows
{
    /// <summary>
    /// Lets the user choose a project archive on a drive; closes once its view model has read it.
    /// </summary>
    public partial class ReadArchiveFromDriveCW : Window
    {
        public ReadArchiveFromDriveCW()
        {
            InitializeComponent();
            DataContextChanged += ReadArchiveFromDriveCW_DataContextChanged;
        }

        private void ReadArchiveFromDriveCW_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProjectArchiveMainVM viewModel = e.NewValue as ProjectArchiveMainVM;
            if (viewModel != null)
            {
                viewModel.ArchiveDownloaded += ViewModel_ArchiveDownloaded;
            }
        }

        private void ViewModel_ArchiveDownloaded(object sender, EventArgs e)
        {
            DialogResult = true;
        }
    }
}
