// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.Commands, _3S.CoDeSys.Core.Components): the
// command interfaces and the command categories, and the component manager's common folder,
// startup culture and plug-in cache (the registered assemblies, read by reflection).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace _3S.CoDeSys.Core.Commands
{
    /// <summary>A command of the host's menus, that can also run as a batch command.</summary>
    public interface ICommand
    {
        Guid Category { get; }

        string Name { get; }

        string Description { get; }

        string ToolTipText { get; }

        Icon SmallIcon { get; }

        Icon LargeIcon { get; }

        bool Enabled { get; }

        string[] BatchCommand { get; }

        bool IsVisible(bool bContextMenu);

        void AddedToUI();

        void RemovedFromUI();

        void ExecuteBatch(string[] arguments);
    }

    /// <summary>A command whose arguments are asked from the user before it runs.</summary>
    public interface IStandardCommand : ICommand
    {
        string[] CreateBatchArguments();
    }

    /// <summary>The host's command categories.</summary>
    public static class CoDeSysGuids
    {
        public static readonly Guid HelpCategory = new Guid("{8B7E7A1C-57E4-4F1D-9E8C-1C5A2F3D6B40}");
    }
}

namespace _3S.CoDeSys.Core.Components
{
    public partial class ComponentManager
    {
        /// <summary>The host's common folder (beside it lie the templates and firmware folders).</summary>
        public string CommonFolder { get; set; } = Path.Combine(Path.GetTempPath(), "Common");

        /// <summary>Whether the host was started in the culture of the operating system.</summary>
        public bool SameStartupCultureAsOS { get; set; } = true;

        /// <summary>The culture the host was started in, when it is not the operating system's.</summary>
        public CultureInfo SpecificStartupCulture { get; set; } = CultureInfo.CurrentUICulture;

        /// <summary>The installed plug-ins: the registered assemblies.</summary>
        public PlugInCache PlugInCache => new PlugInCache(assemblies.Select(a => new PlugInInformation(a, LoadableTypes(a))));
    }

    /// <summary>A plug-in by its GUID and version.</summary>
    public class PlugInName
    {
        public PlugInName(Guid guid, Version version)
        {
            Guid = guid;
            Version = version;
        }

        public Guid Guid { get; }

        public Version Version { get; }
    }

    /// <summary>A type of a plug-in, by the names of the interfaces it implements.</summary>
    public class TypeInformation
    {
        public TypeInformation(Type type)
        {
            ItfTypesFast = type.GetInterfaces().Select(i => i.FullName).ToArray();
        }

        public IEnumerable<string> ItfTypesFast { get; }
    }

    /// <summary>A plug-in's name, its assembly's descriptive attributes and its types.</summary>
    public class PlugInInformation
    {
        public PlugInInformation(Assembly assembly, IEnumerable<Type> types)
        {
            AssemblyName name = assembly.GetName();
            Name = new PlugInName(assembly.ManifestModule.ModuleVersionId, name.Version);
            Title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? name.Name;
            Company = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            Product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
            TypeInfos = types.Select(t => new TypeInformation(t)).ToArray();
        }

        public PlugInName Name { get; }

        public string Title { get; }

        public string Company { get; }

        public string Product { get; }

        public string Copyright { get; }

        public TypeInformation[] TypeInfos { get; }
    }

    /// <summary>The host's list of installed plug-ins.</summary>
    public class PlugInCache
    {
        private readonly List<PlugInInformation> plugIns;

        public PlugInCache(IEnumerable<PlugInInformation> plugIns)
        {
            this.plugIns = plugIns.ToList();
        }

        public Guid[] GetPlugIns()
        {
            return plugIns.Select(p => p.Name.Guid).ToArray();
        }

        public Version[] GetPlugInVersionsFast(Guid plugInGuid)
        {
            return plugIns.Where(p => p.Name.Guid == plugInGuid).Select(p => p.Name.Version).ToArray();
        }

        public PlugInInformation GetPlugInInformation(PlugInName name)
        {
            return plugIns.First(p => p.Name.Guid == name.Guid && p.Name.Version == name.Version);
        }
    }
}
