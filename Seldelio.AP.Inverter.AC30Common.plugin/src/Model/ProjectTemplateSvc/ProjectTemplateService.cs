using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;




using Seldelio.AP.Common.ProjectTemplates;


namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.ProjectTemplateSvc
{
    public class ProjectTemplateService : IProjectTemplateService2
    {
        private const string PROJECT_EXTENSION = ".project";
        private const string TEMPLATE_EXTENSION = ".template";

        private List<IProjectTemplateWrapper> projectTemplateWrappers = new List<IProjectTemplateWrapper>();
        private List<string> productTypes = new List<string>();
        private List<string> newProjectLocations = new List<string>();

        private string templateFolder;
        private IProjectDefaultLocation projectDefaultLocation;

        public List<string> ProductTypes
        {
            get { return productTypes; }
        }

        public List<string> NewProjectLocations
        {
            get
            {
                if (projectDefaultLocation != null)
                    return projectDefaultLocation.NewProjectLocations;
                else
                    return newProjectLocations;
            }
        }

        private string projectFolder;
        public string ProjectFolder
        {
            get { return projectFolder; }
            set
            {
                projectFolder = value;
                // Every assignment also records the folder as a recent location, and this includes
                // the one made in the constructor.
                AddNewProjectLocation(projectFolder);
            }
        }

        public ProjectTemplateService(string templateFolder, IProjectDefaultLocation projectDefaultLocation)
        {
            this.templateFolder = templateFolder;
            this.projectDefaultLocation = projectDefaultLocation;

            // The most recent existing location is used. When there are none, the user's Documents
            // folder is used.
            if (projectDefaultLocation != null && projectDefaultLocation.NewProjectLocations.Count > 0)
            {
                ProjectFolder = projectDefaultLocation.NewProjectLocations[0];
            }
            else
            {
                ProjectFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            PopulateTemplateList();
        }

        public void AddProjectTemplate()
        {
            // Not implemented
        }

        public void AddNewProjectLocation(string newProjectLocation)
        {
            if (projectDefaultLocation != null)
            {
                projectDefaultLocation.AddNewProjectLocation(newProjectLocation);
            }
            else
            {
                // Without a location store, this list only grows: nothing removes duplicates or
                // limits its size.
                newProjectLocations.Add(newProjectLocation);
            }
        }

        public void DeleteProjectLocation(string folder)
        {
            // The last remaining location is never deleted. Without a store, deletion does
            // nothing.
            if (projectDefaultLocation != null && projectDefaultLocation.NewProjectLocations.Count > 1)
            {
                projectDefaultLocation.DeleteNewProjectLocation(folder);
            }
        }

        public void DeleteProjectTemplate(IProjectTypeWrapper projectTypeWrapper)
        {
            // Not implemented
        }

        public string GetProjectTemplateNewFileName(IProjectTypeWrapper selectedProjectTemplate)
        {
            string fileName = string.Empty;

            if (selectedProjectTemplate != null)
            {
                try
                {

                    int i = 1;
                    do
                    {
                        // The counter starts at 1 and picks the first name not already in
                        // ProjectFolder. For example, "Base.project" gives "Base_1" or "Base_2".
                        // The returned name has no extension.
                        fileName = string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(selectedProjectTemplate.ProjectFileName), i++, PROJECT_EXTENSION);
                    }
                    while (File.Exists(Path.Combine(ProjectFolder, fileName)));
                }
                catch
                { }
            }

            return Path.GetFileNameWithoutExtension(fileName);
        }

        public List<IProjectTemplateWrapper> GetTemplates()
        {
            return projectTemplateWrappers;
        }

        public List<IProjectTypeWrapper> GetProjectsForProductAndVersion(string productType, Version fwVersion)
        {
            List<IProjectTypeWrapper> projectTypeWrappers = new List<IProjectTypeWrapper>();

            if (projectTemplateWrappers != null)
            {
                foreach (var projectTemplateWrapper in projectTemplateWrappers.Where(t => t.ProductType == productType).ToList())
                {
                    // Max throws on an empty ProjectVersions list, which happens for a product
                    // folder that has no version subfolders.
                    var maxVersion = projectTemplateWrapper.ProjectVersions.Max(f => f.FwVersion);

                    // A firmware newer than every template falls back to the newest templates. An
                    // older or in-between version with no exact match returns nothing for that
                    // product.
                    if (fwVersion > maxVersion)
                    {
                        // Find project from last available version.
                        foreach (var projectVersion in projectTemplateWrapper.ProjectVersions.Where(fw => fw.FwVersion == maxVersion).ToList())
                        {
                            projectTypeWrappers.AddRange(projectVersion.ProjectTypes);
                        }
                    }
                    else
                    {
                        // Find project wirh exact version.
                        foreach (var projectVersion in projectTemplateWrapper.ProjectVersions.Where(fw => fw.FwVersion == fwVersion).ToList())
                        {
                            projectTypeWrappers.AddRange(projectVersion.ProjectTypes);
                        }
                    }
                }
            }

            return projectTypeWrappers;
        }

        #region implementition

        private List<IProjectTemplateWrapper> PopulateTemplateList()
        {
            if (!string.IsNullOrEmpty(templateFolder))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(templateFolder);
                foreach (var product in directoryInfo.EnumerateDirectories())
                {
                    IProjectTemplateWrapper tempProduct = new ProjectTemplateWrapper();
                    tempProduct.ProductType = product.Name;

                    if (!productTypes.Contains(tempProduct.ProductType))
                    {
                        productTypes.Add(tempProduct.ProductType);
                    }

                    DirectoryInfo tempProductVersions = new DirectoryInfo(product.FullName);
                    foreach (var version in tempProductVersions.EnumerateDirectories())
                    {
                        Version tempVersion;
                        // Only the first two numeric groups are used to build the version. When a
                        // name does not match, TryParse leaves the version null.
                        Regex versionRex = new Regex(@"\D*(\d+).(\d+).*(\d*)");	//for FWTemplates types 0000.xx.xx.xx or Vxx.00.00
                        Match versionMatch = versionRex.Match(version.Name);
                        Version.TryParse(versionMatch.Groups[1].Value + '.' + versionMatch.Groups[2].Value, out tempVersion);

                        IProjectVersionWrapper projectVersion = new ProjectVersionWrapper();
                        projectVersion.FwVersion = tempVersion;

                        tempProduct.ProjectVersions.Add(projectVersion);

                        DirectoryInfo tempVersions = new DirectoryInfo(version.FullName);
                        foreach (var pType in tempVersions.EnumerateDirectories())
                        {
                            DirectoryInfo tempPtype = new DirectoryInfo(pType.FullName);
                            foreach (var projectFile in tempPtype.EnumerateFiles("*" + PROJECT_EXTENSION))
                            {
                                IProjectTypeWrapper projectTypeWrapper = new ProjectTypeWrapper();
                                projectTypeWrapper.FwVersion = tempVersion;
                                projectTypeWrapper.ProjectFileName = projectFile.Name;
                                projectTypeWrapper.ProjectPath = projectFile.FullName;
                                projectTypeWrapper.ProjectType = pType.Name;

                                string tempTemplatePath = projectFile.FullName.Replace(PROJECT_EXTENSION, TEMPLATE_EXTENSION);
                                // A project file is listed only when its matching .template file
                                // exists. A template that cannot be deserialized throws out of
                                // this method.
                                if (GetTemplateFileInfo(projectTypeWrapper, tempTemplatePath))
                                {
                                    projectTypeWrapper.TemplatePath = tempTemplatePath;
                                    projectVersion.ProjectTypes.Add(projectTypeWrapper);
                                }
                            }
                        }
                    }
                    // Sort relies on the version wrapper being comparable. ProjectVersionWrapper's
                    // CompareTo orders newer versions first.
                    tempProduct.ProjectVersions.Sort();
                    projectTemplateWrappers.Add(tempProduct);
                }
            }

            return projectTemplateWrappers;
        }

        private bool GetTemplateFileInfo(IProjectTypeWrapper projectTypeWrapper, string templateFileName)
        {
            if (File.Exists(templateFileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ProjectTemplate));
                using (XmlTextReader reader = new XmlTextReader(templateFileName) { XmlResolver = null })
                {
                    ProjectTemplate projectTemplate = (ProjectTemplate)serializer.Deserialize(reader);
                    // Only the first description entry is used. An empty description array throws.
                    projectTypeWrapper.Description = projectTemplate.Description[0].DefaultString;
                }
                return true;
            }
            else
                return false;
        }

        #endregion implementition


        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion IDisposable Members
    }

    internal class ProjectTemplateWrapper : IProjectTemplateWrapper
    {
        public string ProductType { get; set; }
        public List<IProjectVersionWrapper> ProjectVersions { get; set; }

        public ProjectTemplateWrapper()
        {
            ProjectVersions = new List<IProjectVersionWrapper>();
        }

        public override string ToString()
        {
            return ProductType;
        }
    }

    internal class ProjectTypeWrapper : IProjectTypeWrapper, IComparable
    {
        public string Description { get; set; }
        public Version FwVersion { get; set; }
        public string ProjectFileName { get; set; }
        public string ProjectPath { get; set; }
        public string ProjectType { get; set; }
        public string TemplatePath { get; set; }

        public override string ToString()
        {
            return ProjectType + " : " + FwVersion.ToString();
        }

        public int CompareTo(object obj)
        {
            // The order is descending by firmware version. A null FwVersion compares as the lowest
            // version, and a non-wrapper argument throws InvalidCastException.
            IProjectTypeWrapper objPassed = (IProjectTypeWrapper)obj;

            if (this.FwVersion > objPassed.FwVersion) return -1;

            if (this.FwVersion < objPassed.FwVersion) return 1;

            return 0;
        }
    }
}
