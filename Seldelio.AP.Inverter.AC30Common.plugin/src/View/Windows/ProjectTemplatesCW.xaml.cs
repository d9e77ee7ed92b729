using System.Windows;

namespace Seldelio.AP.Inverter.AC30Common.plugin.View.Windows
{
    /// <summary>
    /// Lets the user choose a project template, the new project's name and its folder; OK needs a
    /// chosen template.
    /// </summary>
    public partial class ProjectTemplatesCW : Window
    {
        public ProjectTemplatesCW()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ProjectTemplatesVM viewModel = DataContext as ViewModel.ProjectTemplatesVM;
            if (viewModel != null && viewModel.SelectedProjectTemplate != null)
            {
                DialogResult = true;
            }
        }
    }
}
