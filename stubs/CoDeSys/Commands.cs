// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.Commands, _3S.CoDeSys.Common): commands,
// batch commands and customised command overrides, and the host's command manager, which creates
// the registered assemblies' commands and lets a customised override take its original's place.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using _3S.CoDeSys.Core.Components;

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

    /// <summary>Takes the place of a command of the host; every member gets the original command.</summary>
    public interface ICustomizedCommand
    {
        Guid OriginalCommandGuid { get; }

        void AddedToUI(ICommand originalCommand);

        void RemovedFromUI(ICommand originalCommand);

        Guid GetCategory(ICommand originalCommand);

        string GetName(ICommand originalCommand);

        string GetDescription(ICommand originalCommand);

        string GetToolTipText(ICommand originalCommand);

        Icon GetSmallIcon(ICommand originalCommand);

        Icon GetLargeIcon(ICommand originalCommand);

        bool GetEnabled(ICommand originalCommand);

        bool IsVisible(bool bContextMenu, ICommand originalCommand);

        string[] GetBatchCommand(ICommand originalCommand);

        void ExecuteBatch(string[] arguments, ICommand originalCommand);
    }

    public interface ICustomizedStandardCommand : ICustomizedCommand
    {
        string[] CreateBatchArguments(bool bInvokedByContextMenu, IStandardCommand originalCommand);
    }

    public interface ICommandManager
    {
        ICommand GetCommand(Guid commandGuid);

        ICommand GetBatchCommand(string[] batchCommand);
    }

    public interface ICommandManager2 : ICommandManager
    {
        void ExecuteCommand(Guid commandGuid, string[] arguments);
    }

    /// <summary>
    /// The host's command manager: its own commands and the [TypeGuid] commands of the registered
    /// assemblies, each made once. A customised command whose original command is known takes
    /// that command's place.
    /// </summary>
    public class CommandManager : ICommandManager2
    {
        private readonly Dictionary<Guid, ICommand> hostCommands = new Dictionary<Guid, ICommand>();
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        /// <summary>Adds a command of the host itself.</summary>
        public void Add(Guid commandGuid, ICommand command)
        {
            hostCommands[commandGuid] = command;
        }

        public ICommand GetCommand(Guid commandGuid)
        {
            ICommand command;
            if (!hostCommands.TryGetValue(commandGuid, out command))
            {
                command = Created<ICommand>().FirstOrDefault(c => c.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false).Cast<TypeGuidAttribute>().Any(a => a.Guid == commandGuid));
            }
            if (command == null)
            {
                return null;
            }
            var customized = Created<ICustomizedCommand>().FirstOrDefault(c => c.OriginalCommandGuid == commandGuid);
            return customized == null ? command : new CustomizedCommand(customized, command);
        }

        public ICommand GetBatchCommand(string[] batchCommand)
        {
            var all = hostCommands.Keys.Concat(Created<ICommand>().Select(c => c.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false).Cast<TypeGuidAttribute>().First().Guid));
            foreach (Guid commandGuid in all.ToList())
            {
                var command = GetCommand(commandGuid);
                if (command.BatchCommand != null && command.BatchCommand.SequenceEqual(batchCommand, StringComparer.OrdinalIgnoreCase))
                {
                    return command;
                }
            }
            return null;
        }

        public void ExecuteCommand(Guid commandGuid, string[] arguments)
        {
            GetCommand(commandGuid).ExecuteBatch(arguments);
        }

        private IEnumerable<T> Created<T>() where T : class
        {
            foreach (var type in ComponentManager.Singleton.Types.Where(t => typeof(T).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(TypeGuidAttribute), false).Length > 0))
            {
                object instance;
                if (!instances.TryGetValue(type, out instance))
                {
                    instance = Activator.CreateInstance(type, true);
                    instances[type] = instance;
                }
                yield return (T)instance;
            }
        }

        /// <summary>A customised command in the place of its original.</summary>
        private class CustomizedCommand : IStandardCommand
        {
            private readonly ICustomizedCommand customized;
            private readonly ICommand original;

            public CustomizedCommand(ICustomizedCommand customized, ICommand original)
            {
                this.customized = customized;
                this.original = original;
            }

            public Guid Category => customized.GetCategory(original);

            public string Name => customized.GetName(original);

            public string Description => customized.GetDescription(original);

            public string ToolTipText => customized.GetToolTipText(original);

            public Icon SmallIcon => customized.GetSmallIcon(original);

            public Icon LargeIcon => customized.GetLargeIcon(original);

            public bool Enabled => customized.GetEnabled(original);

            public string[] BatchCommand => customized.GetBatchCommand(original);

            public bool IsVisible(bool bContextMenu) => customized.IsVisible(bContextMenu, original);

            public void AddedToUI() => customized.AddedToUI(original);

            public void RemovedFromUI() => customized.RemovedFromUI(original);

            public void ExecuteBatch(string[] arguments) => customized.ExecuteBatch(arguments, original);

            public string[] CreateBatchArguments()
            {
                var standard = customized as ICustomizedStandardCommand;
                return standard != null ? standard.CreateBatchArguments(false, original as IStandardCommand) : ((IStandardCommand)original).CreateBatchArguments();
            }
        }
    }

    /// <summary>
    /// The host's File New and File Open: open a project file as the primary project. File New
    /// takes the template, the file name, the folder and the project name.
    /// </summary>
    public class OpenProjectCommand : IStandardCommand
    {
        private readonly bool fromTemplate;

        public OpenProjectCommand(string[] batchCommand, bool fromTemplate)
        {
            BatchCommand = batchCommand;
            this.fromTemplate = fromTemplate;
        }

        public Guid Category => Guid.Empty;

        public string Name => string.Join(" ", BatchCommand);

        public string Description => Name;

        public string ToolTipText => Name;

        public Icon SmallIcon => null;

        public Icon LargeIcon => null;

        public bool Enabled => true;

        public string[] BatchCommand { get; }

        public bool IsVisible(bool bContextMenu) => !bContextMenu;

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public virtual void ExecuteBatch(string[] arguments)
        {
            string path = fromTemplate ? Path.Combine(arguments[2], arguments[1] + ".project") : arguments[0];
            if (fromTemplate)
            {
                File.Copy(Path.ChangeExtension(arguments[0], ".project"), path);
            }
            ((ProjectManager)SystemInstances.Engine.Projects).CreatePrimaryProject(path);
        }
    }

    /// <summary>The host's "object edit": opens each selected object in its default editor.</summary>
    public class EditObjectCommand : OpenProjectCommand
    {
        public EditObjectCommand() : base(new[] { "object", "edit" }, false)
        {
        }

        public override void ExecuteBatch(string[] arguments)
        {
            var frame = SystemInstances.Engine.Frame;
            foreach (var node in SystemInstances.Engine.Projects.PrimaryProject.SelectedSVNodes)
            {
                var stub = node.GetMetaObjectStub();
                frame.OpenEditorView(stub, frame.ViewFactoryManager.GetDefaultEditorViewFactory(stub.ObjectType, stub.EmbeddedObjectTypes), null);
            }
        }
    }
}

namespace _3S.CoDeSys.Core.Commands
{
    /// <summary>
    /// The host's "online sourcedownload" for devices no plug-in takes over: the stand-in host has
    /// no source download of its own, and says so.
    /// </summary>
    public class SourceDownloadCommand : OpenProjectCommand
    {
        public SourceDownloadCommand() : base(new[] { "online", "sourcedownload" }, false)
        {
        }

        public override void ExecuteBatch(string[] arguments)
        {
            SystemInstances.Engine.MessageService.Information("The stand-in host has no source download of its own");
        }
    }
}

namespace _3S.CoDeSys.Common
{
    /// <summary>A command that leaves a result for its caller.</summary>
    public interface IHasReturnValue
    {
        object Returnvalue { get; }
    }
}

namespace _3S.CoDeSys.Core
{
    public partial interface IEngine
    {
        Commands.ICommandManager CommandManager { get; }
    }

    public partial class HostEngine
    {
        private static readonly Guid GUID_FILENEWCOMMAND = new Guid("{142063FF-039A-46ff-AFD8-16C0C4AFAACD}");
        private static readonly Guid GUID_FILEOPENCOMMAND = new Guid("{9D09E965-6254-46fd-9C21-B27FD2E97B52}");
        private static readonly Guid GUID_EDITOBJECTCOMMAND = new Guid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}");
        private static readonly Guid GUID_SOURCEDOWNLOADCOMMAND = new Guid("{9904594C-7A74-4da7-9EFB-1918CAD98B3F}");

        private Commands.CommandManager commandManager;

        /// <summary>The command manager, with the host's File New and File Open.</summary>
        public Commands.ICommandManager CommandManager
        {
            get
            {
                if (commandManager == null)
                {
                    commandManager = new Commands.CommandManager();
                    commandManager.Add(GUID_FILENEWCOMMAND, new Commands.OpenProjectCommand(new[] { "file", "new" }, true));
                    commandManager.Add(GUID_FILEOPENCOMMAND, new Commands.OpenProjectCommand(new[] { "file", "open" }, false));
                    commandManager.Add(GUID_EDITOBJECTCOMMAND, new Commands.EditObjectCommand());
                    commandManager.Add(GUID_SOURCEDOWNLOADCOMMAND, new Commands.SourceDownloadCommand());
                }
                return commandManager;
            }
        }
    }
}
