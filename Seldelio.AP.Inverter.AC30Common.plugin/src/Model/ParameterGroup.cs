/*
 * Holds a group name and its parameter tags from XML, plus a download mark. Setting the mark
 * passes it down to the parameters registered with AddDownloadParameter and then raises
 * DownloadToDriveChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// A named group of parameters, read from the device's ParameterGroup fragment; marking the
    /// group for download marks every parameter in it.
    /// </summary>
    [XmlRoot("ParameterGroup")]
    public class ParameterGroup : IParameterGroup, IDownloadToDrive
    {
        private readonly List<IDownloadToDrive> downloadParameters = new List<IDownloadToDrive>();
        /// <summary>
        /// Null is a third state besides true and false, and it is stored and passed down like the
        /// other two.
        /// </summary>
        private bool? downloadToDrive;

        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>The tags of the group's parameters, comma separated.</summary>
        [XmlAttribute("parameterIds")]
        public string ParameterIds { get; set; } = string.Empty;

        public event EventHandler DownloadToDriveChanged;

        [XmlIgnore]
        public bool? DownloadToDrive
        {
            get
            {
                return this.downloadToDrive;
            }
            set
            {
                SetDownloadToDrive(value, true, false);
            }
        }

        public void AddDownloadParameter(IDownloadToDrive parameter)
        {
            this.downloadParameters.Add(parameter);
        }

        public void SetDownloadToDrive(bool? value, bool updateChildren, bool updateParent)
        {
            this.downloadToDrive = value;
            if (updateChildren)
            {
                // Each parameter updates its own children but not its parent, so the change only
                // flows down and never comes back to this group.
                foreach (IDownloadToDrive parameter in this.downloadParameters)
                {
                    parameter.SetDownloadToDrive(value, true, false);
                }
            }
            // Raised after the parameters are updated, so listeners see them already changed.
            DownloadToDriveChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
