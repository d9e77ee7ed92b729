using System;
using System.Collections.Generic;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core.Commands;
using System.Drawing;
using System.IO;
using _3S.CoDeSys.Core.Components;
using Seldelio.Common;

namespace Seldelio.AP.Common.Plugin
{
    /// <summary>
    /// Help command that opens the locally installed PDD manual. It is offered in the help category
    /// and appears only in menus and toolbars, never in context menus.
    /// </summary>
    [TypeGuid("{8F3A28EE-6370-45EC-BC18-0BCDBD595E59}")]
    public class PDDHelpCommand : IStandardCommand, IAmSeldelio
    {
        #region ICommand Members
        /// <summary>
        /// batch command definition
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[] { "PDD Manual" };
        }

        public void AddedToUI()
        {
        }

        public string[] BatchCommand
        {
            get
            {
                return new string[] { "PDD Manual", "PDD Manual" };
            }
        }

        public Guid Category
        {
            get
            {
                return CoDeSysGuids.HelpCategory;
            }
        }

        /// <summary>
        /// describes of this command. Used for tooltips, Command configuration dialog and status bar
        /// </summary>
        public string Description
        {
            get
            {
                return "PDD Manual";
            }
        }

        public bool Enabled
        {
            get { return true; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            // The batch form takes exactly one argument, matching what CreateBatchArguments
            // produces. A null array or any other count does nothing and shows no message.
            if (arguments != null && arguments.Length == 1)
                OpenPDDHelp();
        }

        private void OpenPDDHelp()
        {
            // find the common folder with respect to the installation folder
            DirectoryInfo comFolder = new DirectoryInfo(ComponentManager.Singleton.CommonFolder);
            // The manual folder sits beside the common folder, so the search starts from the
            // common folder's parent.
            comFolder = comFolder.Parent;

            // does the PDD manual folder exist?
            if (File.Exists(Path.Combine(comFolder.FullName, "Seldelio PDD manual", "default.html")))
            {
                // open default.html, takes the user to the correct page
                System.Diagnostics.Process.Start(Path.Combine(comFolder.FullName, "Seldelio PDD manual", "default.html"));
            }
            else
            {
                //display error information
                _3S.CoDeSys.Core.SystemInstances.Engine.MessageService.Information("PDD Manual files not found");
            }
        }

        #endregion

        /// <summary>
        /// Lists every installed plug-in that implements IAmSeldelio. Any failure while reading the
        /// plug-in cache is swallowed, so the list may come back partial or empty.
        /// </summary>
        private void SetComponentDetails(CommonAboutBoxModel data)
        {
            try
            {
                PlugInCache picCache = ComponentManager.Singleton.PlugInCache;
                Guid[] pluginGuids = picCache.GetPlugIns();
                foreach (Guid pluginGuid in pluginGuids)     // for each plugin
                {
                    ExaminePluginForSeldelioInterface(data, picCache, pluginGuid);
                }
            }
            catch (Exception)
            {
            }
        }

        private void ExaminePluginForSeldelioInterface(CommonAboutBoxModel data, PlugInCache pic, Guid pluginGuid)
        {
            // Every installed version of the plug-in is examined. The break below stops only the
            // type loop for the current version, so each version can add one entry.
            foreach (Version version in pic.GetPlugInVersionsFast(pluginGuid))        // for each version of plugin
            {
                PlugInName pluginName = new PlugInName(pluginGuid, version);
                PlugInInformation pluginInformation = pic.GetPlugInInformation(pluginName);
                TypeInformation[] typeInfo = pluginInformation.TypeInfos;   // get type info
                foreach (TypeInformation typeInformation in typeInfo)       // for each type info
                {
                    // test for Seldelio
                    if (PluginHasSeldelioInterface(data, pluginInformation, typeInformation) == true)
                        break;
                }
            }
        }

        private bool PluginHasSeldelioInterface(CommonAboutBoxModel data, PlugInInformation pluginInformation, TypeInformation typeInformation)
        {
            IEnumerable<String> ifaceNames;
            ifaceNames = typeInformation.ItfTypesFast;
            string seldelioInterfaceName = (typeof(Seldelio.AP.Common.IAmSeldelio).Name);
            bool seldelioInterfaceFound = false;
            foreach (string iface in ifaceNames)
            {
                // This is a case-insensitive suffix match on the interface name, so a
                // namespace-qualified name still matches. An interface name shorter than
                // "IAmSeldelio" gives a negative start index, and String.Compare then throws
                // ArgumentOutOfRangeException.
                if (String.Compare(iface, iface.Length - seldelioInterfaceName.Length, seldelioInterfaceName, 0, seldelioInterfaceName.Length, true) == 0)
                {
                    // Version can be null; in that case the line reads just " - V".
                    string detail = pluginInformation.Company + "\n" + pluginInformation.Product +
                        " - V" + pluginInformation.Name.Version?.ToString() + "\n" + pluginInformation.Copyright;
                    data.Components.Add(new stringPair() { Message = pluginInformation.Title.ToString(), Detail = detail});
                    seldelioInterfaceFound = true;
                    break;
                }
            }
            return seldelioInterfaceFound;
        }

        private void SetApplicationDetails(CommonAboutBoxModel data)
        {
            data.ApplicationName = Seldelio.Common.Localisation.Strings.SeldelioFennotor;
            data.ApplicationDetails = GetType().Assembly.GetName().FullName + " " + GetType().Assembly.GetName().CultureInfo.DisplayName + " " + GetType().Assembly.GetName().Version.ToString();
        }

        #region ICommand2 Members

        public bool IsVisible(bool bContextMenu)
        {
            // Returning false for context menus keeps the command out of right-click menus.
            return !bContextMenu;
        }

        public Icon LargeIcon
        {
            get { return Seldelio.Common.Properties.Resources.PC_Black; }
        }

        public string Name
        {
            get
            {
                return "PDD Help";
            }
        }

        #endregion


        #region ICommand Members

        public void RemovedFromUI()
        {
        }

        #endregion

        #region IStandardCommand Members
        public Icon SmallIcon
        {
            get { return Seldelio.Common.Properties.Resources.PC_Black16; }
        }

        public string ToolTipText
        {
            get
            {
                return "PDD Help";
            }
        }
        #endregion

    }

}
