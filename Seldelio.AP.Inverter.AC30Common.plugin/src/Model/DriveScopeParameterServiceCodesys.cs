using System.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Seldelio.AP.Inverter.AC30Common.plugin.Model.Factories;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc;
using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.DeviceCommunicationEditor;
using _3S.CoDeSys.Core.Online;


namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Class providing methods to query the drives parameter services and store the retieved results in the project archive
    /// </summary>
    public class DriveScopeParameterServiceCodesys : DriveParameterServiceCodesys, IDriveParameterService3
    {
        public DriveScopeParameterServiceCodesys(IParameterSetProvider1 parameterSetProvider, IUploadDownloadManager2 uploadDownloadManager)
            : base(parameterSetProvider, uploadDownloadManager)
        {
            PopulateSpecialvariables();
        }

        private static readonly string applDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\AC30Scope";
        private static readonly string specialVarXmlFile = applDataFolder + @"\SpecialScopeVariables.xml";
        private Dictionary<long, IParameterNameInfo1> specialScopeVariables = new Dictionary<long, IParameterNameInfo1>();
        private string basedirectory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A user file in local application data takes precedence over the embedded resource.
        /// </summary>
        private void PopulateSpecialvariables()
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            if (File.Exists(specialVarXmlFile))
            {
                xmldoc.Load(specialVarXmlFile);
            }
            else
            {
                xmldoc.LoadXml(Seldelio.AP.Inverter.AC30Common.plugin.Properties.Resources.SpecialScopeVariables_xml);
            }
            foreach (XmlElement scopeVariableElement in xmldoc.GetElementsByTagName("SpecialScopeVar"))
            {
                IParameterNameInfo1 parameterNameInfo = new ParameterNameInfo();
                // A tag that is not an integer throws, and a repeated tag throws on Add, failing
                // the constructor.
                parameterNameInfo.PNO = Int32.Parse(scopeVariableElement.GetAttribute("tag"));
                parameterNameInfo.Name = scopeVariableElement.GetAttribute("name");
                parameterNameInfo.Units = scopeVariableElement.GetAttribute("units");
                // Every special variable is typed REAL whatever the file says.
                parameterNameInfo.Type = "REAL";

                specialScopeVariables.Add(parameterNameInfo.PNO, parameterNameInfo);
            }
        }

        #region Overriden methods

        public override IParameterNameInfo GetParameterNameInfo(IPAddress ipaddress, long tag)
        {
            // Special variables take precedence over drive parameters with the same tag.
            if (specialScopeVariables.ContainsKey(tag))
            {
                return specialScopeVariables[tag];
            }

            return base.GetParameterNameInfo(ipaddress, tag);

        }

        public override XmlDocument GetDriveMenus(IPAddress ipaddress)
        {
            XmlDocument xmldoc = base.GetDriveMenus(ipaddress);

            XmlElement menu = xmldoc.CreateElement("menu");
            menu.SetAttribute("name", "Special Variables");


            foreach (IParameterNameInfo1 parameterInfo in specialScopeVariables.Values)
            {
                XmlElement param = xmldoc.CreateElement("parameter");
                param.SetAttribute("pno", parameterInfo.PNO.ToString());
                param.SetAttribute("name", parameterInfo.Name);
                param.SetAttribute("units", parameterInfo.Units);
                menu.AppendChild(param);
            }

            // Assumes the document's second child is the root element, with the XML declaration as
            // the first child.
            xmldoc.ChildNodes[1].AppendChild(menu);

            return xmldoc;
        }


        #endregion
    }

    


}
