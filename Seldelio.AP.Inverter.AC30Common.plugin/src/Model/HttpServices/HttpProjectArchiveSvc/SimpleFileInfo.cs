using System;
using Seldelio.AP.Common.ProjectArchiveSvc;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc
{
    /// <summary>
    /// One entry of a drive's file listing.
    /// </summary>
    internal class SimpleFileInfo : ISimpleFileInfo
    {
        #region ISimpleFileInfo Members

        public DateTime CreationDate { get; private set; }


        public string FileOrFolderName { get; private set; }


        public bool IsActiveApplicationArchive { get; set; }


        public bool IsFolder { get; private set; }


        public string Length { get; private set; }


        public string SourceDisk { get; private set; }

        #endregion

        /// <summary>
        /// The length is kept as the raw listing text. The marker "&lt;DIR&gt;" in place of a size
        /// is what marks a folder.
        /// </summary>
        public SimpleFileInfo(string fileName, string length, DateTime creationDate, string sourceDisk)
        {
            FileOrFolderName = fileName;
            Length = length;
            IsFolder = length == "<DIR>";
            CreationDate = creationDate;
            SourceDisk = sourceDisk;
        }
    }
}
