/*
 * Declares the network services for a drive's files: a factory that creates and destroys a file
 * transfer and a file browser, and the numbered versions that extend each one. The transfer
 * methods return void. Their results arrive through the completed and progress events, or through
 * Error in IFileTransfer2. Every call names the drive by its IP address, and most also name a
 * disk, so one service instance can reach several drives. The Destroy methods take no argument.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Seldelio.AP.Common.ProjectArchiveSvc
{
    /// <summary>
    /// Creates the services that reach a drive's files over the network. The numbered interfaces
    /// are its later versions.
    /// </summary>
    public partial interface IProjectArchiveSvcFactory : IDisposable
    {
        IFileTransfer CreateFileTransfer();

        IFileBrowser CreateFileBrowser();

        void DestroyFileTransfer();

        void DestroyFileBrowser();
    }

    public partial interface IProjectArchiveSvcFactory2 : IProjectArchiveSvcFactory
    {
    }

    public partial interface IProjectArchiveSvcFactory3 : IProjectArchiveSvcFactory2
    {
    }

    /// <summary>Sends files to a drive and fetches files from it.</summary>
    public interface IFileTransfer : IDisposable
    {
        /// <summary>
        /// WriteToDrive and GetFromDrive report completion and progress only through these events.
        /// A handler attached after the call may miss them.
        /// </summary>
        event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;

        event EventHandler<DownloadProgressEventArgs> DownloadProgress;

        event EventHandler<UploadCompletedEventArgs> UploadCompleted;

        event EventHandler<UploadProgressEventArgs> UploadProgress;

        void WriteToDrive(IPAddress ipaddress, string disk, byte[] fileBytes, string filename);

        void GetFromDrive(IPAddress ipaddress, string disk, string sourceFolder, string destinationFolder, string sourceFilename, string destinationFilename);
    }

    public interface IFileTransfer1 : IFileTransfer
    {
        /// <summary>
        /// These Port80 variants take no disk argument, unlike WriteToDrive and GetFromDrive.
        /// </summary>
        void WriteToDriveUsingPort80(IPAddress ipaddress, byte[] fileBytes, string filename);

        void GetFromDriveUsingPort80(IPAddress ipaddress, string sourceFolder, string destinationFolder, string sourceFilename, string destinationFilename);
    }

    public interface IFileTransfer2 : IFileTransfer1
    {
        /// <summary>
        /// A failure is exposed as an Exception property, because the transfer methods return
        /// nothing.
        /// </summary>
        Exception Error { get; }

        void CopyFile(IPAddress ipaddress, string sourceDisk, string destinationDisk, string sourceFolder, string destinationFolder, string sourceFilename, string destinationFilename);
    }

    /// <summary>Lists a folder of a drive's disk.</summary>
    public interface IFileBrowser : IDisposable
    {
        /// <summary>
        /// This is the only member in this file that returns its result directly.
        /// </summary>
        List<ISimpleFileInfo> GetFiles(IPAddress ipaddress, string disk, string folder);
    }

    public interface IFileBrowser2 : IFileBrowser
    {
        void DeleteFile(IPAddress ipaddress, string disk, string filename);

        void RenameFileOrFolder(IPAddress ipaddress, string disk, string name, string newName);
    }

    /// <summary>One entry of a drive's file listing.</summary>
    public interface ISimpleFileInfo
    {
        DateTime CreationDate { get; }

        string FileOrFolderName { get; }

        bool IsActiveApplicationArchive { get; set; }

        bool IsFolder { get; }

        /// <summary>
        /// Length is a string, so it has to be parsed before it can be compared as a number.
        /// </summary>
        string Length { get; }

        string SourceDisk { get; }
    }
}
