using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Serves drive parameter queries and writes from the CODESYS parameter set, using the
    /// upload/download manager for live values.
    /// </summary>
    public class DriveParameterServiceCodesys : IDriveParameterService3
    {
        IParameterSetProvider2 parameterSetProvider;
        IUploadDownloadManager6 uploadDownloadManager;

        Dictionary<long, List<IParameter9>> parameterSectionParentDictionary = new Dictionary<long, List<IParameter9>>();
        public DriveParameterServiceCodesys(IParameterSetProvider1 parameterSetProvider, IUploadDownloadManager2 uploadDownloadManager)
        {
            // The "as" casts give null when the providers do not support the newer interfaces, and
            // the first use would then throw.
            this.parameterSetProvider = parameterSetProvider as IParameterSetProvider2;
            this.uploadDownloadManager = uploadDownloadManager as IUploadDownloadManager6;
            // The section index is built once here, so parameters added later are not reflected in
            // the menus.
            PopulateParameterParentSectionDictionary();
        }
        // both versions of GetDriveMenus wont be called by GMALive (there is not a menu system in the terminal emulator),
        // but should be implemented to keep the communications interface intact.
        #region GetDriveMenus
        public virtual XmlDocument GetDriveMenus(IPAddress ipaddress)
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // create an XML declaration.
            XmlElement root = doc.DocumentElement;
            doc.InsertBefore(dec, root);
            // Create root-level Elements and append it to the document.
            XmlElement rootElement = doc.CreateElement(string.Empty, "menu", string.Empty);
            // find the root Sections in Codesys.
            Dictionary<int, IParameterSection3> rootSections = new Dictionary<int, IParameterSection3>();
            foreach (IParameter p in parameterSetProvider.GetParameterSet(false))
            {
                IParameterSection3 section = p.Section as IParameterSection3;
                if (section != null)
                {
                    // Climbing is capped at 10 levels. A deeper parameter stops below the root and
                    // is left out by the check that follows.
                    int i = 10; //Number of times you will try
                    while (section.Section != null && i > 0)
                    {
                        section = section.Section as IParameterSection3;
                        i--;
                    }
                    if (section.Section == null)
                    {
                        if (!rootSections.ContainsKey(section.Id))
                        {
                            rootSections.Add(section.Id, section);
                        }
                    }
                }
            }
            foreach (IParameterSection3 rootSection in rootSections.Values)
            {
                AttachChildElements(doc, rootElement, rootSection);
            }
            // The root element is appended only after it is filled, so the declaration inserted
            // earlier stays first in the document.
            doc.AppendChild(rootElement);
            return doc;
        }
        /// <summary>
        /// Gets parameter list of enumeration values.
        /// </summary>
        /// <param name="tag">Parameter tag number.</param>
        /// <returns>List of strings with all enumaration names.</returns>
        public List<String> GetEnumParameterValues(IPAddress ipaddress, long tag)
        {
            List<String> enumValues = new List<String>();

            IDataElementNode6 dataElementNode = parameterSetProvider.GetDataElement(tag) as IDataElementNode6;
            // Reads the live drive value before the enumeration list is read.
            uploadDownloadManager.GetValueInDriveAtLogin(dataElementNode);

            if (dataElementNode.EnumerationValues != null)
            {
                foreach (IEnumerationValue enumerationValue in dataElementNode.EnumerationValues)
                {
                    enumValues.Add(enumerationValue.VisibleName);
                }
            }

            return enumValues;
        }
        /// <summary>
        /// Get the parameter name for a given PNO (tag) in the loaded IDX file.
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <param name="tag">The integer tag to look for in the drive.</param>
        /// <returns>Returns the parameter name from the Seldelio Drive Application Builder.</returns>
        public string GetParameterName(IPAddress ipaddress, long tag)
        {
            var dataElement = parameterSetProvider.GetDataElement(tag);
            return dataElement != null ? dataElement.VisibleName : string.Empty;
        }
        /// <summary>
        /// Get all parameter names from the loaded IDX.
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <returns>Dictioanry with the parameter names and PNOs in the loaded IDX file.</returns>
        public Dictionary<long, string> GetAllParameterNames(IPAddress ipaddress)
        {
            var parameters = new Dictionary<long, string>();
            // Add throws if two data elements share a ParameterId.
            foreach (IDataElementNode dataElement in parameterSetProvider.GetDataElements())
            {
                parameters.Add(dataElement.ParameterId, dataElement.VisibleName);
            }
            return parameters;
        }

        /// <summary>
        /// Get all parameters info from the loaded IDX.
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <returns>ParameterNameInfoCollection with the parameter names, units and PNOs in the loaded IDX file.</returns>
        public IParameterNameInfoCollection GetAllParameters(IPAddress ipaddress)
        {
            IParameterNameInfoCollection parameters = new ParameterNameInfoCollection();
            foreach (IDataElementNode dataElement in parameterSetProvider.GetDataElements())
            {
                ParameterNameInfo parameterNameInfo = new ParameterNameInfo();
                parameterNameInfo.Name = dataElement.VisibleName;
                parameterNameInfo.PNO = dataElement.ParameterId;
                parameterNameInfo.Type = dataElement.Type;
                // Types starting with "time" are always reported in seconds, whatever unit the
                // element declares.
                if (parameterNameInfo.Type.ToLowerInvariant().StartsWith("time"))
                {
                    parameterNameInfo.Units = "s";
                }
                else
                {
                    parameterNameInfo.Units = dataElement.Unit;
                }
                parameters.ParameterList.Add(parameterNameInfo);
            }
            return parameters;
        }

        /// <summary>
        /// Get the parameter current value for a given PNO (tag).
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <param name="tag">The integer tag to look for in the drive.</param>
        /// <returns>An object with the values.</returns>
        public object GetParameterValue(IPAddress ipaddress, long tag)
        {
            var dataElement = parameterSetProvider.GetDataElement(tag) as IDataElementNode6;
            if (dataElement == null)
            {
                return string.Empty;
            }
            uploadDownloadManager.GetValueInDriveAtLogin(dataElement);
            return dataElement.ValueInDriveAtLogin != null ? dataElement.ValueInDriveAtLogin.ToString() : string.Empty;
        }

        /// <summary>
        /// Get the parameter current value for a given PNO (tag).
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <param name="tag">The integer tag to look for in the drive.</param>
        /// <returns>An object with the values.</returns>
        public object GetParameterValueWithTimeStamp(IPAddress ipaddress, long tag, out TimeSpan timeStamp)
        {
            //Not used by TerminalEmulator
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get the parameter info for a given PNO (tag) in the loaded IDX file.
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <param name="tag">The integer tag to look for in the drive.</param>
        /// <returns>Information about the parameter value from the loaded IDX file.</returns>
        public virtual IParameterNameInfo GetParameterNameInfo(IPAddress ipaddress, long tag)
        {
            var dataElement = parameterSetProvider.GetDataElement(tag);

            var parameterNameInfo = new ParameterNameInfo();
            if (dataElement != null)
            {
                parameterNameInfo.Name = dataElement.VisibleName;
                parameterNameInfo.PNO = tag;
                parameterNameInfo.Type = dataElement.Type;
                if (parameterNameInfo.Type.ToLowerInvariant().StartsWith("time"))
                {
                    parameterNameInfo.Units = "s";
                }
                else
                {
                    parameterNameInfo.Units = dataElement.Unit;
                }
            }
            else
            {
                // Unknown tags still return an entry, so results from GetParameterNameInfos line
                // up one-to-one with the requested tags.
                parameterNameInfo.Name = "Unknown Tag";
            }

            return parameterNameInfo;
        }

        /// <summary>
        /// Get all the parameters info for a given list of PNOs (tags) in the loaded IDX file.
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <param name="tagList">The list of integer tags to look for in the drive.</param>
        /// <returns>Collection of information for all parameters.</returns>
        public IParameterNameInfoCollection GetParameterNameInfos(IPAddress ipaddress, List<long> tagList)
        {
            IParameterNameInfoCollection parameters = new ParameterNameInfoCollection();
            foreach (long tag in tagList)
            {
                // If the returned info does not implement IParameterNameInfo1, a null entry is
                // added.
                var parameterInfo = GetParameterNameInfo(ipaddress, tag) as IParameterNameInfo1;
                parameters.ParameterList.Add(parameterInfo);
            }

            return parameters;
        }

        /// <summary>
        /// Get the current parameter value information for a given PNO (tag).
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <param name="tag">The integer tag to look for in the drive.</param>
        /// <returns>Information about the parameter value.</returns>
        public IParameterValueInfo GetParameterValueInfo(IPAddress ipaddress, long tag)
        {
            var dataElement = parameterSetProvider.GetDataElement(tag) as IDataElementNode6;
            IParameterValueInfo parameterValueInfo = new ParameterValueInfo();
            if (dataElement != null)
            {
                uploadDownloadManager.GetValueInDriveAtLogin(dataElement);
                parameterValueInfo.PNO = tag;
                parameterValueInfo.Units = dataElement.Unit;
                // An empty value is reported when the element exists but no live value was read.
                parameterValueInfo.Value = dataElement.ValueInDriveAtLogin != null ? dataElement.ValueInDriveAtLogin.ToString() : string.Empty;
            }

            return parameterValueInfo;
        }

        /// <summary>
        /// Get all the current parameter value information for a given list of PNOs (tags).
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <param name="tagList">The list of integer tags to look for in the drive.</param>
        /// <returns>Information about all parameters values.</returns>
        public IParameterValueInfoCollection GetParameterValueInfos(IPAddress ipaddress, List<long> tagList)
        {
            // Unknown tags are dropped, so the result can be shorter than tagList and must be
            // matched by PNO, not position.
            IParameterValueInfoCollection parameters = new ParameterValueInfoCollection();
            List<IDataElementNode6> dataElements = new List<IDataElementNode6>();
            foreach (long tag in tagList)
            {
                var dataElement = parameterSetProvider.GetDataElement(tag) as IDataElementNode6;
                if (dataElement != null)
                {
                    dataElements.Add(dataElement);
                }
            }
            // All values are fetched in one batch before the results are built.
            uploadDownloadManager.GetValuesInDriveAtLogin(dataElements);
            foreach (IDataElementNode6 dataElement in dataElements)
            {
                IParameterValueInfo1 parameterValueInfo = new ParameterValueInfo();
                parameterValueInfo.PNO = dataElement.ParameterId;
                parameterValueInfo.Units = dataElement.Unit;
                parameterValueInfo.Value = dataElement.ValueInDriveAtLogin != null ? dataElement.ValueInDriveAtLogin.ToString() : string.Empty;

                parameters.ParameterList.Add(parameterValueInfo);
            }

            return parameters;
        }

        /// <summary>
        /// Get all the current parameter value information for a given list of PNOs (tags).
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <param name="tagList">The list of integer tags to look for in the drive.</param>
        /// <returns>Information about all parameters values.</returns>
        public IParameterValueInfoCollection GetParameterValueInfosWithTimeStamp(IPAddress ipaddress, List<long> tagList)
        {
            //Not used in TerminalEmulator
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get the current parameter value information for a given PNO (tag).
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <param name="tag">The integer tag to look for in the drive.</param>
        /// <returns>Information about the parameter value.</returns>
        public IParameterValueInfo1 GetParameterValueInfoWithTimeStamp(IPAddress ipaddress, long tag)
        {
            //Not used in TerminalEmulator
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set the parameter value for a given PNO (tag).
        /// </summary>
        /// <param name="ipaddress">IP address of the target.</param>
        /// <param name="tag">The integer tag.</param>
        /// <param name="value">Parameter value to set.</param>
        public void SetParameterValue(IPAddress ipaddress, long tag, string value)
        {
            var dataElement = parameterSetProvider.GetDataElement(tag);
            // Writes directly, without checking configuration mode. The value goes in as text and
            // is not validated here.
            uploadDownloadManager.ForceWriteParameterValueNoConfigModeCheck(dataElement, value);
        }
        #endregion

        #region Private functions

        /// <summary>
        /// This function will Populate a Dictionary<long, list<IParameter9>> parameterSectionParentDictionary; 
        /// with the parent section as the key. It will be used to extract the child/parent 
        /// information to put into the xml document
        /// </summary>
        private void PopulateParameterParentSectionDictionary()
        {
            // Groups parameters by their immediate section id, so AttachChildElements only finds
            // the parameters placed directly in each section.
            foreach (IParameter9 p in parameterSetProvider.GetParameterSet(false))
            {
                IParameterSection3 section = p.Section as IParameterSection3;
                if (section != null)
                {
                    if (!parameterSectionParentDictionary.ContainsKey(section.Id))
                    {
                        parameterSectionParentDictionary.Add(section.Id, new List<IParameter9>());
                    }
                    parameterSectionParentDictionary[section.Id].Add(p);
                }
            }
        }
        /// <summary>
        /// A recursive function that will go through all the parents of XMLElement
        /// checking everytime for children, until it runs out of children to add.
        /// </summary>
        /// <param name="parentDoc">The XmlDocument the elements are created in.</param>
        /// <param name="xmlElement">The XmlElement that is the parent.</param>
        /// <param name="parameterSection">The section whose parameters and subsections to add.</param>
        private void AttachChildElements(XmlDocument parentDoc, XmlElement xmlElement, IParameterSection3 parameterSection)
        {
            // Each section becomes a "menu" element under its parent. Its own parameters come
            // first, then the nested subsections.
            XmlElement section = parentDoc.CreateElement("menu");
            section.SetAttribute("name", parameterSection.Name);
            xmlElement.AppendChild(section);

            // Scans the whole dictionary for one key, which matches at most one entry.
            foreach (KeyValuePair<long, List<IParameter9>> keyValue in parameterSectionParentDictionary.Where(k => k.Key == parameterSection.Id))
            {
                foreach (IParameter9 p in keyValue.Value)
                {
                    // This is where we need to tie the parameterid to the datasource object and get the tag
                    IDataElementNode dataElement = parameterSetProvider.GetDataElement(p.Id);
                    XmlElement parameter = parentDoc.CreateElement("parameter");
                    parameter.SetAttribute("name", dataElement.VisibleName);
                    parameter.SetAttribute("pno", dataElement.ParameterId.ToString());
                    parameter.SetAttribute("type", dataElement.Type);
                    section.AppendChild(parameter);
                }
            }

            foreach (IParameterSection3 subSection in parameterSection.SubSections)
            {
                AttachChildElements(parentDoc, section, subSection);
            }
        }
        #endregion
        #region Unused

        public IParameterValueInfo GetEnumParameterValueInfoInEnglish(IPAddress ipaddress, long tag)
        {
            throw new NotImplementedException();
        }

        public IParameterValueInfo1 GetEnmParameterValueInfoInEnglishWithTimeStamp(IPAddress ipaddress, long tag)
        {
            throw new NotImplementedException();
        }

        public object GetEnumParameterValueInEnglish(IPAddress ipaddress, long tag)
        {
            throw new NotImplementedException();
        }

        public object GetEnumParameterValueInEnglishWithTimeStamp(IPAddress ipaddress, long tag, out TimeSpan timeStamp)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
