using System;
using System.Collections.Generic;

namespace Seldelio.AP.Common.ProjectTemplates
{
    /// <summary>Creates the project template service.</summary>
    public interface IProjectTemplateSvcFactory : IDisposable
    {
        IProjectTemplateService CreateProjectTemplateService();
    }

    /// <summary>The project templates of a templates folder, and the folders new projects go to.</summary>
    public interface IProjectTemplateService : IDisposable
    {
        List<string> ProductTypes { get; }

        List<string> NewProjectLocations { get; }

        string ProjectFolder { get; set; }

        void AddProjectTemplate();

        void AddNewProjectLocation(string newProjectLocation);

        void DeleteProjectLocation(string folder);

        void DeleteProjectTemplate(IProjectTypeWrapper projectTypeWrapper);

        string GetProjectTemplateNewFileName(IProjectTypeWrapper selectedProjectTemplate);

        List<IProjectTemplateWrapper> GetTemplates();
    }

    public interface IProjectTemplateService2 : IProjectTemplateService
    {
        List<IProjectTypeWrapper> GetProjectsForProductAndVersion(string productType, Version fwVersion);
    }

    /// <summary>The folders new projects were last made in.</summary>
    public interface IProjectDefaultLocation
    {
        List<string> NewProjectLocations { get; }

        void AddNewProjectLocation(string stLocation);

        void DeleteNewProjectLocation(string stLocation);
    }

    /// <summary>The templates of one product, by firmware version.</summary>
    public interface IProjectTemplateWrapper
    {
        string ProductType { get; set; }

        List<IProjectVersionWrapper> ProjectVersions { get; set; }
    }

    /// <summary>The templates of one firmware version.</summary>
    public interface IProjectVersionWrapper
    {
        Version FwVersion { get; set; }

        List<IProjectTypeWrapper> ProjectTypes { get; set; }
    }

    /// <summary>One template project: its file, its .template file and its description.</summary>
    public interface IProjectTypeWrapper
    {
        string Description { get; set; }

        Version FwVersion { get; set; }

        string ProjectFileName { get; set; }

        string ProjectPath { get; set; }

        string ProjectType { get; set; }

        string TemplatePath { get; set; }
    }
}
