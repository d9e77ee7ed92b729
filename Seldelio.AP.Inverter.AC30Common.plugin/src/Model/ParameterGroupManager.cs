using _3S.CoDeSys.Core.Objects;
using Seldelio.AP.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Manage parameter groupings
    /// </summary>
    public class ParameterGroupManager : IParameterGroupManager
    {
        private IParameterSetProvider parameterSetProvider;
        private List<IParameterGroup> parameterGroups = new List<IParameterGroup>();
        public ParameterGroupManager(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;

            // The Application group is added before the XML groups, so it is always at index 0 of
            // ParameterGroups, even when reading the device items fails.
            AddApplicationGroup();
            GetGroupsFromXml();
        }

        private void GetGroupsFromXml()
        {
            // Any failure here, including a malformed Data string or a non-GenericObject item,
            // stops the scan silently, and groups added before the failure are kept.
            try
            {
                // Only the device's "items" custom value is read; if it is missing or not
                // enumerable, no XML groups are added and only Application remains.
                if (parameterSetProvider.GetDevice(false).CustomItems.GetSerializableValue("items") is IEnumerable enumerable)
                {
                    foreach (GenericObject element in enumerable)
                    {
                        XElement xmlFragment = XElement.Parse(element.GetSerializableValue("Data").ToString());
                        string localName = xmlFragment.Name.LocalName.ToLowerInvariant();

                        switch (localName)
                        {
                            // Element names are compared in lower case, so "ParameterGroup" and
                            // "parametergroup" both match.
                            case "parametergroup":
                                AddParameterGroup(xmlFragment);
                                break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Application group is always available - contains parameters that form part of the application and are downloaded regardless
        /// </summary>
        private void AddApplicationGroup()
        {
            // Always available.
            IParameterGroup application = new ParameterGroup();
            application.Name = "Application";

            if (application is IDownloadToDrive applicationIDownloadToDrive)
            {
                applicationIDownloadToDrive.DownloadToDrive = true;
            }

            this.parameterGroups.Add(application);
        }

        /// <summary>
        /// Create a dynamically defined prameter group
        /// </summary>
        /// <param name="xmlFragment"></param>
        private void AddParameterGroup(XElement xmlFragment)
        {
            switch (xmlFragment.Name.LocalName.ToLowerInvariant())
            {
                case "parametergroup":
                    try
                    {
                        // Deserialize the whole group container
                        IParameterGroup container = (ParameterGroup)NetSerialization.Deserialize(typeof(ParameterGroup), xmlFragment);

                        // Parameters are serialized as a list of IDs
                        List<string> parameterIds = container.ParameterIds.Split(',').ToList();

                        foreach (string parameterId in parameterIds)
                        {
                            // Each ID is parsed on its own, so an ID that is not numeric or an
                            // empty entry from a trailing comma is skipped without dropping the
                            // rest of the group.
                            try
                            {
                                // Get the full element from the serializable id
                                IDownloadToDrive element = this.parameterSetProvider.GetDataElements().Where(p => p.ParameterId == long.Parse(parameterId)).FirstOrDefault() as IDownloadToDrive;

                                // Add to our list
                                if (element is IDownloadToDrive downloadToDriveObject)
                                {
                                    // Lookups that find no element, or an element that is not
                                    // IDownloadToDrive, yield null and are skipped.
                                    container.AddDownloadParameter(downloadToDriveObject);
                                }
                            }
                            catch
                            {
                                // Probably the parameter no longer exists.
                            }
                        }

                        // Every group loaded from XML is marked for download, whatever flag was
                        // deserialized with it.
                        if (container is IDownloadToDrive downloadToDriveItem)
                        {
                            downloadToDriveItem.DownloadToDrive = true;
                        }

                        // A group is only added if deserialization succeeds; a failed fragment is
                        // dropped without affecting the other groups.
                        this.parameterGroups.Add(container);
                    }
                    catch
                    {

                    }
                    break;
            }
        }

        /// <summary>
        /// Return the parameter groups
        /// </summary>
        public List<IParameterGroup> ParameterGroups
        {
            get
            {
                // The live list is returned, so callers that change it change this manager's
                // groups.
                return this.parameterGroups;
            }
        }
    }
}
