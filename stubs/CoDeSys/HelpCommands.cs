// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.Components): the component manager's startup
// culture and plug-in cache (the registered assemblies, read by reflection).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace _3S.CoDeSys.Core.Components
{
    public partial class ComponentManager
    {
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
