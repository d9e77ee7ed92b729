// Stand-in for the host IDE's SDK (_3S.CoDeSys.LibManObject): the libraries an application's
// library manager holds, managed libraries and placeholders, and the redirection of a placeholder
// to a chosen library. A placeholder resolves to its redirection, else to its default library.
using System;
using System.Collections.Generic;

namespace _3S.CoDeSys.LibManObject
{
    public interface ILibManItem
    {
        string Name { get; }

        string Namespace { get; }
    }

    public interface IManagedLibrary
    {
        Version Version { get; }
    }

    public interface IManagedLibManItem2 : ILibManItem
    {
        IManagedLibrary ManagedLibrary { get; }
    }

    /// <summary>The library a placeholder stands for at present.</summary>
    public interface IPlaceholderResolution
    {
        string DisplayName { get; }
    }

    public interface IPlaceholderLibManItem4 : ILibManItem
    {
        string PlaceholderName { get; }

        string DefaultResolution { get; }

        IPlaceholderResolution EffectiveResolution { get; }
    }

    public interface IPlaceholderRedirection
    {
        void SetRedirectedPlaceholderResolution(string placeholderName, string resolution);
    }

    public partial interface ILibManObject5
    {
        ILibManItem[] GetAllLibraries(bool includeNested);

        IPlaceholderRedirection PlaceholderRedirection { get; }
    }

    /// <summary>A library referenced by its display name ("Title, Version (Company)").</summary>
    public class ManagedLibManItem : ILibManItem, IManagedLibManItem2, IManagedLibrary
    {
        public ManagedLibManItem(string name, string nameSpace, Version version)
        {
            Name = name;
            Namespace = nameSpace;
            Version = version;
        }

        public string Name { get; }

        public string Namespace { get; }

        public Version Version { get; }

        public IManagedLibrary ManagedLibrary => this;
    }

    /// <summary>A placeholder of the library manager, resolved through the manager's redirections.</summary>
    public class PlaceholderLibManItem : IPlaceholderLibManItem4
    {
        private readonly LibManObject libMan;

        public PlaceholderLibManItem(LibManObject libMan, string placeholderName, string defaultResolution)
        {
            this.libMan = libMan;
            PlaceholderName = placeholderName;
            DefaultResolution = defaultResolution;
        }

        public string Name => PlaceholderName;

        public string Namespace => PlaceholderName;

        public string PlaceholderName { get; }

        public string DefaultResolution { get; }

        public IPlaceholderResolution EffectiveResolution
        {
            get
            {
                string resolution;
                if (!libMan.Redirections.TryGetValue(PlaceholderName, out resolution))
                {
                    resolution = DefaultResolution;
                }
                return resolution == null ? null : new Resolution(resolution);
            }
        }

        private class Resolution : IPlaceholderResolution
        {
            public Resolution(string displayName)
            {
                DisplayName = displayName;
            }

            public string DisplayName { get; }
        }
    }

    public partial class LibManObject : IPlaceholderRedirection
    {
        public List<ILibManItem> Libraries { get; } = new List<ILibManItem>();

        public Dictionary<string, string> Redirections { get; } = new Dictionary<string, string>();

        public ILibManItem[] GetAllLibraries(bool includeNested)
        {
            // This stub ignores includeNested and returns the Libraries list as it stands; in the
            // host's library manager the flag decides whether libraries that other libraries
            // reference are listed too.
            return Libraries.ToArray();
        }

        public IPlaceholderRedirection PlaceholderRedirection => this;

        public void SetRedirectedPlaceholderResolution(string placeholderName, string resolution)
        {
            Redirections[placeholderName] = resolution;
        }
    }
}
