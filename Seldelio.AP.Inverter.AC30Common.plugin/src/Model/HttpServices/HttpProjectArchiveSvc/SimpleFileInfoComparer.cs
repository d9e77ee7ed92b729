using System;
using System.Collections.Generic;
using Seldelio.AP.Common.ProjectArchiveSvc;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc
{
    /// <summary>
    /// Orders folders before files, then sorts by name within each group.
    /// </summary>
    internal class SimpleFileInfoComparer : IComparer<ISimpleFileInfo>
    {
        #region IComparer<ISimpleFileInfo> Members

        public int Compare(ISimpleFileInfo x, ISimpleFileInfo y)
        {
            // The arguments are compared in reverse order (y before x), so true (folder) sorts
            // first.
            int result = y.IsFolder.CompareTo(x.IsFolder);
            if (result == 0)
                result = x.FileOrFolderName.CompareTo(y.FileOrFolderName);
            return result;
        }

        #endregion
    }
}
