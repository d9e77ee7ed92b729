using Seldelio.AP.Common.ProjectTemplates;
using System;
using System.Collections.Generic;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.ProjectTemplateSvc
{
    internal class ProjectVersionWrapper : IProjectVersionWrapper, IComparable
    {
        public Version FwVersion { get; set; }
        public List<IProjectTypeWrapper> ProjectTypes { get; set; }

        public ProjectVersionWrapper()
        {
            ProjectTypes = new List<IProjectTypeWrapper>();
        }

        public override string ToString()
        {
            // Throws if FwVersion has not been set, since the constructor leaves it null.
            return this.FwVersion.ToString();
        }

        public int CompareTo(object obj)
        {
            // CompareTo returns -1 when this version is higher, so sorting a list of these orders
            // firmware versions newest first; obj must implement IProjectVersionWrapper or the
            // cast throws.
            IProjectVersionWrapper v = (IProjectVersionWrapper)obj;
            if (this.FwVersion > v.FwVersion)
                return (-1);
            if (this.FwVersion < v.FwVersion)
                return (1);
            return 0;
        }
    }
}
