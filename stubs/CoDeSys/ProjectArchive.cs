// Stand-in for the host IDE's SDK (_3S.CoDeSys.ProjectArchive): the host's project archive
// service. Its archive is a plain XML file holding the project's name, the archived items and
// the project file; extracting writes the project file where the user (here the option storage)
// says, asking the notify handler before it overwrites a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Options;

namespace _3S.CoDeSys.ProjectArchive
{
    /// <summary>A kind of content an archive can hold (compile information, libraries, ...).</summary>
    public interface IProjectArchiveCategory
    {
        Guid TypeGuid { get; }
    }

    /// <summary>One item of an archive in its category.</summary>
    public interface IProjectArchiveItem
    {
        IProjectArchiveCategory Category { get; }

        string Id { get; }
    }

    public enum PromptErrorResult
    {
        Abort,
        Retry,
        Ignore,
    }

    public enum PromptOverwriteResult
    {
        Cancel,
        Overwrite,
        Skip,
    }

    /// <summary>Answers the questions the extraction asks.</summary>
    public interface IExtractProjectArchiveNotifyHandler
    {
        PromptErrorResult PromptError(string stItemOrFile, string stReason);

        PromptOverwriteResult PromptOverwrite(string stItemOrFile, string stAdditionalText);
    }

    public interface IProjectArchiveService
    {
        IProjectArchiveCategory GetCategory(Guid typeGuid);

        void SaveArchiveFile(int projectHandle, Stream archive, IEnumerable<IProjectArchiveItem> items, bool compact);

        void LoadArchiveFile(Stream archive, out string stArchiveName, out IEnumerable<IProjectArchiveItem> items, out IEnumerable<string> userDefinedCategoryNames, out string stFileHint);

        DialogResult SelectArchiveContentsToExtract(IWin32Window owner, string stArchiveName, IEnumerable<IProjectArchiveItem> items, IEnumerable<string> userDefinedCategoryNames, string stFileHint, out string stDestProjFile, out IEnumerable<IProjectArchiveItem> selectedItems, out IDictionary<string, string> folders);

        bool ExtractArchiveFile(Stream archive, string stDestProjFile, IEnumerable<IProjectArchiveItem> selectedItems, IDictionary<string, string> folders, IExtractProjectArchiveNotifyHandler notifyHandler);
    }

    [TypeGuid("{F23B52AD-F5EC-4785-BC13-F1FB7F998DB5}")]
    public class ProjectArchiveService : IProjectArchiveService
    {
        /// <summary>The host's option key of the project archive dialogs, and the extract folder in it.</summary>
        public const string OPTION_KEY = "{5B2F1C2E-8E44-4B57-9C4A-2F4C4F1E6A10}";
        public const string EXTRACT_LOCATION = "ExtractProjectLocation";

        public IProjectArchiveCategory GetCategory(Guid typeGuid)
        {
            return new Category(typeGuid);
        }

        public void SaveArchiveFile(int projectHandle, Stream archive, IEnumerable<IProjectArchiveItem> items, bool compact)
        {
            string path = SystemInstances.Engine.Projects.GetProjectByHandle(projectHandle).Id;
            var element = new XElement("ProjectArchive",
                new XAttribute("name", Path.GetFileNameWithoutExtension(path)),
                new XAttribute("compact", compact),
                items.Select(i => new XElement("Item", new XAttribute("category", i.Category.TypeGuid), new XAttribute("id", i.Id))),
                new XElement("Project", File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : string.Empty));
            // Unlike CODESYS, whose project archives are ZIP packages, this stub writes an XML
            // document holding the project file as Base64; the items are recorded only by category
            // and id, and none of their contents is stored.
            element.Save(archive);
        }

        public void LoadArchiveFile(Stream archive, out string stArchiveName, out IEnumerable<IProjectArchiveItem> items, out IEnumerable<string> userDefinedCategoryNames, out string stFileHint)
        {
            var element = XElement.Load(archive);
            stArchiveName = (string)element.Attribute("name");
            items = element.Elements("Item").Select(i => (IProjectArchiveItem)new Item(new Category((Guid)i.Attribute("category")), (string)i.Attribute("id"))).ToList();
            userDefinedCategoryNames = new string[0];
            stFileHint = stArchiveName + ".project";
        }

        /// <summary>Takes every item, and the project file in the extract folder of the options (else the documents folder).</summary>
        public DialogResult SelectArchiveContentsToExtract(IWin32Window owner, string stArchiveName, IEnumerable<IProjectArchiveItem> items, IEnumerable<string> userDefinedCategoryNames, string stFileHint, out string stDestProjFile, out IEnumerable<IProjectArchiveItem> selectedItems, out IDictionary<string, string> folders)
        {
            // No dialog is shown and owner is ignored here, though the host lets the user choose;
            // every item is selected and the destination comes from the stored option.
            var key = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(OPTION_KEY);
            string folder = key.HasValue(EXTRACT_LOCATION, typeof(string)) ? (string)key[EXTRACT_LOCATION] : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            stDestProjFile = Path.Combine(folder, stFileHint);
            selectedItems = items;
            folders = new Dictionary<string, string>();
            return DialogResult.OK;
        }

        public bool ExtractArchiveFile(Stream archive, string stDestProjFile, IEnumerable<IProjectArchiveItem> selectedItems, IDictionary<string, string> folders, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            var element = XElement.Load(archive);
            if (File.Exists(stDestProjFile) && notifyHandler.PromptOverwrite(stDestProjFile, string.Empty) != PromptOverwriteResult.Overwrite)
            {
                return false;
            }
            try
            {
                // selectedItems and folders are ignored in this stub: only the project file is
                // written.
                File.WriteAllBytes(stDestProjFile, Convert.FromBase64String((string)element.Element("Project")));
            }
            catch (IOException ex)
            {
                return notifyHandler.PromptError(stDestProjFile, ex.Message) == PromptErrorResult.Ignore;
            }
            return true;
        }

        private class Category : IProjectArchiveCategory
        {
            public Category(Guid typeGuid)
            {
                TypeGuid = typeGuid;
            }

            public Guid TypeGuid { get; }
        }

        private class Item : IProjectArchiveItem
        {
            public Item(IProjectArchiveCategory category, string id)
            {
                Category = category;
                Id = id;
            }

            public IProjectArchiveCategory Category { get; }

            public string Id { get; }
        }
    }
}
