// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.SourceDownload, the file services of an
// online device, target settings and the host's folders and profile): the host's source download
// manager, which sends each folder of an application's source files to the drive and runs the
// plug-in's source download once a download, and the online device's file download and upload,
// which keep the files in the drive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using _3S.CoDeSys.Core.Device;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.SourceDownload;
using _3S.CoDeSys.Core.TargetSettings;

namespace _3S.CoDeSys.Core.SourceDownload
{
    /// <summary>A plug-in's source download: the host calls it for each download of the source.</summary>
    public interface ISourceDownload
    {
        void DownloadFromCreatingBootproject();

        void DownloadFromProgramDownload();

        void DownloadFromUserCommand();

        void DownloadToSelectedDevice(IOnlineDevice online, bool includeCompileInfo, bool disconnectAfter);
    }

    public interface ISourceDownloadBASICParametersEx
    {
        int TimeoutInMs { get; set; }

        bool IncludeCompileInfo { get; set; }
    }

    public interface ISourceDownloadManager
    {
        ISourceDownloadBASICParametersEx DefaultSourceDownloadParameters { get; }

        string GetSourceFileDir(Guid applicationGuid);

        IDictionary<string, IEnumerable<string>> MapProjectSourceFilesToTargetArchiveFilenames(Guid applicationGuid, Guid codeSignature);

        IEnumerable<string> OrderSourceFileListAccordingToDeviceUpload(string[] sourceFilenames);

        bool PerformSourceDownload(ISourceDownload sourceDownload, IOnlineDevice onlineDevice, KeyValuePair<string, IEnumerable<string>> folderFiles, ISourceDownloadBASICParametersEx parameters);
    }

    /// <summary>
    /// The source files of an application lie in a folder of the temporary folder; the mapping
    /// groups them by their sub-folder ("" for the top).
    /// </summary>
    public class SourceDownloadManager : ISourceDownloadManager
    {
        private readonly HashSet<string> handedFolders = new HashSet<string>();
        private ISourceDownload current;

        public ISourceDownloadBASICParametersEx DefaultSourceDownloadParameters { get; } = new Parameters();

        public string GetSourceFileDir(Guid applicationGuid)
        {
            return Path.Combine(Path.GetTempPath(), "SourceFiles", applicationGuid.ToString("N"));
        }

        public IDictionary<string, IEnumerable<string>> MapProjectSourceFilesToTargetArchiveFilenames(Guid applicationGuid, Guid codeSignature)
        {
            string dir = GetSourceFileDir(applicationGuid);
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(dir.Length).TrimStart(Path.DirectorySeparatorChar))
                .GroupBy(f => Path.GetDirectoryName(f))
                .ToDictionary(g => g.Key, g => (IEnumerable<string>)g.Select(Path.GetFileName).ToList());
        }

        public IEnumerable<string> OrderSourceFileListAccordingToDeviceUpload(string[] sourceFilenames)
        {
            return sourceFilenames.OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends the folder's files (paths in the source folder of the online device's application)
        /// through the online device's file download and answers whether each reached the drive.
        /// A download hands each of its folders once: the plug-in's own download runs at the first
        /// folder of a download, that is for a new source download or a folder handed again.
        /// </summary>
        public bool PerformSourceDownload(ISourceDownload sourceDownload, IOnlineDevice onlineDevice, KeyValuePair<string, IEnumerable<string>> folderFiles, ISourceDownloadBASICParametersEx parameters)
        {
            if (sourceDownload != current || !handedFolders.Add(folderFiles.Key))
            {
                current = sourceDownload;
                handedFolders.Clear();
                handedFolders.Add(folderFiles.Key);
                sourceDownload.DownloadToSelectedDevice(onlineDevice, parameters.IncludeCompileInfo, false);
            }
            var device = (OnlineDevice)onlineDevice;
            var deviceObject = (DeviceObject.IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, device.DeviceObjectGuid).Object;
            string dir = GetSourceFileDir(deviceObject.ApplicationObject.MetaObject.ObjectGuid);
            bool reached = true;
            foreach (string file in folderFiles.Value)
            {
                string path = Path.Combine(dir, file);
                byte[] sent = null;
                if (File.Exists(path))
                {
                    using (var source = File.OpenRead(path))
                    {
                        var download = (IFileDownload2)device.CreateFileDownload(source, file);
                        download.EndDownload(download.BeginDownload(true, null, null));
                    }
                    device.Drive.Files.TryGetValue(file, out sent);
                }
                reached &= sent != null && sent.SequenceEqual(File.ReadAllBytes(path));
            }
            return reached;
        }

        private class Parameters : ISourceDownloadBASICParametersEx
        {
            public int TimeoutInMs { get; set; }

            public bool IncludeCompileInfo { get; set; }
        }
    }
}

namespace _3S.CoDeSys.Core.TargetSettings
{
    public interface ITargetSettings
    {
        bool GetBoolValue(string path, bool defaultValue);
    }

    public interface ITargetSettingsProvider
    {
        ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceIdentification);
    }

    public interface ITargetSettingsManager
    {
        ITargetSettingsProvider Settings { get; }
    }

    /// <summary>The target settings of the device types the host knows (by device id), as boolean values by path.</summary>
    public class TargetSettingsManager : ITargetSettingsManager, ITargetSettingsProvider
    {
        public Dictionary<string, Dictionary<string, bool>> Devices { get; } = new Dictionary<string, Dictionary<string, bool>>();

        public ITargetSettingsProvider Settings => this;

        public ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceIdentification)
        {
            Dictionary<string, bool> values;
            return Devices.TryGetValue(deviceIdentification.Id, out values) ? new TargetSettings(values) : null;
        }

        private class TargetSettings : ITargetSettings
        {
            private readonly Dictionary<string, bool> values;

            public TargetSettings(Dictionary<string, bool> values)
            {
                this.values = values;
            }

            public bool GetBoolValue(string path, bool defaultValue)
            {
                bool value;
                return values.TryGetValue(path, out value) ? value : defaultValue;
            }
        }
    }
}

namespace _3S.CoDeSys.Core.Online
{
    public enum DownloadProgress
    {
        Init,
        Write,
        Ready,
    }

    public enum UploadProgress
    {
        Initializing,
        Uploading,
        Finished,
    }

    public interface IFileDownload2
    {
        IAsyncResult BeginDownload(bool overwrite, AsyncCallback callback, object state);

        void GetProgress(IAsyncResult asyncResult, out DownloadProgress progress, out long current, out long length);

        void CancelDownload(IAsyncResult asyncResult);

        void EndDownload(IAsyncResult asyncResult);
    }

    public interface IFileUpload2
    {
        IAsyncResult BeginUpload(bool overwrite, AsyncCallback callback, object state);

        void GetProgress(IAsyncResult asyncResult, out UploadProgress progress, out long current, out long length);

        void CancelUpload(IAsyncResult asyncResult);

        void EndUpload(IAsyncResult asyncResult);
    }

    public partial interface IOnlineDevice2
    {
        object CreateFileDownload(Stream source, string fileName);
    }

    public interface IOnlineDevice4 : IOnlineDevice2
    {
        object CreateFileUpload(Stream destination, string fileName);
    }

    public partial interface IOnlineApplication
    {
        Guid CodeId { get; }

        Guid DataId { get; }

        void Login(bool onlineChange);

        void Logout();
    }

    public partial class NetworkDevice
    {
        /// <summary>The files the drive keeps, by name.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
    }

    public partial class OnlineDevice : IOnlineDevice4
    {
        /// <summary>Sends the stream to the drive as a file of that name.</summary>
        public object CreateFileDownload(Stream source, string fileName)
        {
            return new FileTransfer(() => { var bytes = new MemoryStream(); source.CopyTo(bytes); Drive.Files[fileName] = bytes.ToArray(); return bytes.Length; });
        }

        /// <summary>Fetches the drive's file of that name into the stream.</summary>
        public object CreateFileUpload(Stream destination, string fileName)
        {
            return new FileTransfer(() => { byte[] bytes = Drive.Files[fileName]; destination.Write(bytes, 0, bytes.Length); return bytes.Length; });
        }

        private class FileTransfer : IFileDownload2, IFileUpload2
        {
            private readonly Func<long> transfer;
            private long length = -1;

            public FileTransfer(Func<long> transfer)
            {
                this.transfer = transfer;
            }

            public IAsyncResult BeginDownload(bool overwrite, AsyncCallback callback, object state) => Task.Run(() => length = transfer());

            public IAsyncResult BeginUpload(bool overwrite, AsyncCallback callback, object state) => BeginDownload(overwrite, callback, state);

            public void GetProgress(IAsyncResult asyncResult, out DownloadProgress progress, out long current, out long length)
            {
                progress = asyncResult.IsCompleted ? DownloadProgress.Ready : DownloadProgress.Write;
                current = length = this.length;
            }

            public void GetProgress(IAsyncResult asyncResult, out UploadProgress progress, out long current, out long length)
            {
                progress = asyncResult.IsCompleted ? UploadProgress.Finished : UploadProgress.Uploading;
                current = length = this.length;
            }

            public void CancelDownload(IAsyncResult asyncResult)
            {
            }

            public void CancelUpload(IAsyncResult asyncResult)
            {
            }

            public void EndDownload(IAsyncResult asyncResult) => ((Task)asyncResult).Wait();

            public void EndUpload(IAsyncResult asyncResult) => ((Task)asyncResult).Wait();
        }
    }

    public partial class OnlineApplication
    {
        public void Login(bool onlineChange)
        {
            OnlineDevice.Connect();
        }

        /// <summary>Disconnects from the drive; the host then raises its after-logout event for the device.</summary>
        public void Logout()
        {
            OnlineDevice.Disconnect();
            manager.OnAfterDeviceLogout(device.DeviceObjectGuid);
        }
    }
}

namespace _3S.CoDeSys.Core.LanguageModel
{
    public partial interface ILanguageModelManager
    {
        void GenerateCode(Guid applicationGuid, bool b1, bool b2);

        void GetCompiledIds(Guid applicationGuid, out Guid codeId, out Guid dataId);
    }

    public partial class LanguageModelManager
    {
        private readonly Dictionary<Guid, Tuple<Guid, Guid>> compiledIds = new Dictionary<Guid, Tuple<Guid, Guid>>();

        /// <summary>Compiles the application: it gets new code and data signatures.</summary>
        public void GenerateCode(Guid applicationGuid, bool b1, bool b2)
        {
            compiledIds[applicationGuid] = Tuple.Create(Guid.NewGuid(), Guid.NewGuid());
        }

        /// <summary>The signatures of the last compile; throws when the application was never compiled.</summary>
        public void GetCompiledIds(Guid applicationGuid, out Guid codeId, out Guid dataId)
        {
            var ids = compiledIds[applicationGuid];
            codeId = ids.Item1;
            dataId = ids.Item2;
        }
    }
}

namespace _3S.CoDeSys.DeviceObject
{
    public partial interface IDeviceObject
    {
        /// <summary>The device's application, or null.</summary>
        IObject ApplicationObject { get; }
    }

    public partial class DeviceObject
    {
        public IObject ApplicationObject => MetaObject == null ? null : ((Core.Objects.ObjectManager)Core.SystemInstances.ObjectMgr)
            .GetObjectsBelow(MetaObject.ObjectGuid, o => o is ApplicationObject.IApplicationObject)
            .Select(m => m.Object).FirstOrDefault(o => o is ApplicationObject.IApplicationObject);
    }
}

namespace _3S.CoDeSys.DeviceObject.DeviceIdentification
{
    /// <summary>The identification of a device of this maker's family; deviceType is its type number.</summary>
    public class DeviceIdentificationSeldelioDevice3 : Core.Device.DeviceIdentification
    {
        public int deviceType => Type;
    }
}

namespace _3S.CoDeSys.Core
{
    public partial interface IProgressCallback
    {
        bool Aborting { get; }
    }

    public interface IOEMCustomization
    {
        /// <summary>The folder name the product uses under the user's folders.</summary>
        string ProductPathComponent { get; }
    }

    public interface IEngine3 : IEngine
    {
        IOEMCustomization OEMCustomization { get; }
    }

    public partial class HostEngine : IEngine3, IOEMCustomization
    {
        public IOEMCustomization OEMCustomization => this;

        public string ProductPathComponent => "CODESYS";
    }

    public static partial class SystemInstances
    {
        public static ISourceDownloadManager SourceDownloadMgr { get; } = new SourceDownloadManager();

        public static ITargetSettingsManager TargetSettingsMgr { get; } = new TargetSettingsManager();

        /// <summary>The host's main window; the stand-in shows none.</summary>
        public static System.Windows.Forms.IWin32Window FrameForm => null;
    }
}

namespace _3S.CoDeSys.Core.Components
{
    /// <summary>Which version of a component to create.</summary>
    public interface IVersionConstraint
    {
    }

    public class NewestVersionConstraint : IVersionConstraint
    {
    }

    public partial class ComponentManager
    {
        /// <summary>The host's common folder (beside it lie the templates and firmware folders).</summary>
        public string CommonFolder { get; set; } = Path.Combine(Path.GetTempPath(), "Common");

        /// <summary>The profile the host was started with.</summary>
        public string ActiveProfileName { get; set; } = "CODESYS";
    }

    public partial class InstanceFactory
    {
        /// <summary>The component of that type GUID, or null when none is registered.</summary>
        public T TryCreateInstance<T>(Guid typeGuid, IVersionConstraint constraint) where T : class
        {
            try
            {
                return ComponentManager.Singleton.CreateInstance(typeGuid) as T;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
