using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Seldelio.AP.Common.ProjectTemplates;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.ProjectTemplateSvc;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    /// <summary>
    /// The File New dialog: the project templates of every product and firmware version, the one
    /// chosen, the folder the new project goes to and its free file name.
    /// </summary>
    public class ProjectTemplatesVM : ViewModelBase
    {
        private readonly IProjectTemplateService projectTemplateService;
        private object selectedProjectTemplate;
        private string selectedTemplateNewFileName;

        /// <param name="templateNewFilePath">The path the host proposes for the new project; its folder, if it has one, is where the project goes.</param>
        public ProjectTemplatesVM(IProjectTemplateSvcFactoryProvider projectTemplateSvcFactoryProvider, string templateNewFilePath)
        {
            projectTemplateService = projectTemplateSvcFactoryProvider.ProjectTemplateSvcFactory.CreateProjectTemplateService();
            string folder = string.IsNullOrEmpty(templateNewFilePath) ? null : Path.GetDirectoryName(templateNewFilePath);
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                projectTemplateService.ProjectFolder = folder;
            }
            ProjectTemplates = projectTemplateService.GetTemplates()
                .SelectMany(p => p.ProjectVersions)
                .SelectMany(v => v.ProjectTypes)
                .ToList();
        }


        /// <summary>Every template, each shown as "type : version".</summary>
        public List<IProjectTypeWrapper> ProjectTemplates { get; }

        public List<string> ProjectLocations => projectTemplateService.NewProjectLocations;

        public object SelectedProjectTemplate
        {
            get { return selectedProjectTemplate; }
            set
            {
                selectedProjectTemplate = value;
                OnPropertyChanged("SelectedProjectTemplate");
                SelectedTemplateNewFileName = projectTemplateService.GetProjectTemplateNewFileName(value as IProjectTypeWrapper);
            }
        }

        /// <summary>The new project's name (no extension): the template's name with the first free number.</summary>
        public string SelectedTemplateNewFileName
        {
            get { return selectedTemplateNewFileName; }
            set { selectedTemplateNewFileName = value; OnPropertyChanged("SelectedTemplateNewFileName"); }
        }

        public string ProjectFolder
        {
            get { return projectTemplateService.ProjectFolder; }
            set
            {
                projectTemplateService.ProjectFolder = value;
                OnPropertyChanged("ProjectFolder");
                OnPropertyChanged("ProjectLocations");
                SelectedTemplateNewFileName = projectTemplateService.GetProjectTemplateNewFileName(selectedProjectTemplate as IProjectTypeWrapper);
            }
        }


        public override void Dispose()
        {
            projectTemplateService.Dispose();
        }
    }
}
