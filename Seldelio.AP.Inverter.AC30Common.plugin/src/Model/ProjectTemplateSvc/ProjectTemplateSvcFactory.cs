/*
 * Lazily builds one project template service, caches it for later calls and disposes it on
 * Dispose; the service is given a template folder derived from the host's common folder.
 */
using System;
using System.IO;
using _3S.CoDeSys.Core.Components;
using Seldelio.AP.Common.ProjectTemplates;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.ProjectTemplateSvc {
    public class ProjectTemplateSvcFactory : IProjectTemplateSvcFactory, IDisposable {
        IProjectTemplateService projectTemplateService = null;

        public IProjectTemplateService CreateProjectTemplateService() {
            // The cached instance is reused until Dispose clears it, after which the next call
            // builds a new one.
            if(projectTemplateService == null) {
                projectTemplateService = new ProjectTemplateService(GetTemplateFolder(), new ProjectDefaultLocation());
            }
            return projectTemplateService;
        }

        string GetTemplateFolder() {
            string retValue = null;
            string commonFolder = ComponentManager.Singleton.CommonFolder;
            // Lowercases the whole path, then replaces every "common", e.g. "C:\App\Common"
            // becomes "c:\app\templates".
            var templateFolder = commonFolder.ToLowerInvariant().Replace(@"common", @"templates");
            // The result stays null when the "seldelio" subfolder is absent.
            if(Directory.Exists(Path.Combine(templateFolder, "seldelio"))) {
                retValue = Path.Combine(templateFolder, "seldelio");
            }
            return retValue;
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            // Clearing the field makes a repeated Dispose call do nothing further.
            if(projectTemplateService != null) {
                projectTemplateService.Dispose();
                projectTemplateService = null;
            }
        }
    }
}
