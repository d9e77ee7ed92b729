/*
 * Keeps named scope channel setups in one XML file under the user's local application data folder,
 * and saves or loads captured scope traces as XML files that the user picks through file dialogs.
 * The constructor turns the setup file name into a full path, so every setup method reads and
 * rewrites that same file. Each setup change loads the whole collection from the file, changes it
 * and serializes it back over the file. The list behind SavedChannelSetups is replaced only by
 * ReadChannelSetupFromFile and DeleteSelectedChannelSetup, so a setup added by
 * SaveChannelSetupToFile appears there only after the next read.
 */
using Microsoft.Win32;
using Seldelio.AP.Common.Scope;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope
{
    public class SaveScopeManager : ISaveScopeDataManager1
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this folder path is ready when
        /// the constructor checks for the folder and creates it.
        /// </summary>
        private string applDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\AC30Scope\\";
        private string setupFileName = "ScopeChannelSetups.xml";
        /// <summary>
        /// Stays null until a read or a delete assigns it, and SavedChannelSetups returns it as it
        /// is.
        /// </summary>
        private List<ISaveChannelSetup> savedChannelSetups;

        /// <summary>
        /// Holds pairs of dialog description and wildcard pattern separated by bars, and is shared
        /// by the save and open dialogs below.
        /// </summary>
        private string scopeFileFilter = "AC30 Scope (*.ac30scope.xml) |*.ac30scope.xml| All Files (*.*)|*.*";
        private string scopeFileExtension = "ac30scope.xml";

        public IEnumerable<ISaveChannelSetup> SavedChannelSetups
        {
            get
            {
                return savedChannelSetups;
            }
        }
        public ISaveChannelSetup SelectedSavedChannelSetup { get; set; }

        public SaveScopeManager()
        {
            // Creates the folder so that later FileStream and StreamWriter calls on the setup file
            // have a directory to work in.
            if (!Directory.Exists(this.applDataFolder))
            {
                Directory.CreateDirectory(applDataFolder);
            }

            // Turns the bare file name into a full path once, and every later read and write of
            // setups uses this result.
            this.setupFileName = applDataFolder + setupFileName;
        }


        /// <summary>
        /// Loads all saved setups and selects the first one, or none when the file holds none. Any
        /// failure, such as a missing file on first use, is swallowed and leaves the list and the
        /// selection as they were.
        /// </summary>
        public void ReadChannelSetupFromFile()
        {
            try
            {
                SavedChannelSetupCollection chartChannelSetupsAll;
                XmlSerializer serializer = new XmlSerializer(typeof(SavedChannelSetupCollection));

                using (FileStream file = new FileStream(this.setupFileName, FileMode.Open))
                {
                    chartChannelSetupsAll = (SavedChannelSetupCollection)serializer.Deserialize(file);
                }

                this.savedChannelSetups = chartChannelSetupsAll.ScopeChannelSetups.Cast<ISaveChannelSetup>().ToList();

                this.SelectedSavedChannelSetup = savedChannelSetups.Count > 0 ? savedChannelSetups[0] : null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes every setup whose Id matches the selected one from the in-memory list and
        /// rewrites the file with the remainder. Does nothing when no setup is selected.
        /// </summary>
        public void DeleteSelectedChannelSetup()
        {
            if (this.SelectedSavedChannelSetup != null)
            {
                List<SavedChannelSetup> remainingSetups = new List<SavedChannelSetup>();

                foreach (ISaveChannelSetup savedSetup in this.SavedChannelSetups)
                {
                    if (savedSetup.Id != this.SelectedSavedChannelSetup.Id)
                    {
                        remainingSetups.Add(savedSetup as SavedChannelSetup);
                    }
                }

                // The file is read again only to obtain the collection object it holds. Its setup
                // list is then replaced wholesale by the in-memory remainder, so the file ends up
                // matching memory rather than its previous content.
                SavedChannelSetupCollection chartChannelSetupsAll = null;
                XmlSerializer serializer = null;
                try
                {
                    serializer = new XmlSerializer(typeof(SavedChannelSetupCollection));

                    using (FileStream file = new FileStream(this.setupFileName, FileMode.Open))
                    {
                        chartChannelSetupsAll = (SavedChannelSetupCollection)serializer.Deserialize(file);
                    }
                }
                catch
                {

                }

                if (chartChannelSetupsAll == null)
                {
                    chartChannelSetupsAll = new SavedChannelSetupCollection();
                }


                chartChannelSetupsAll.ScopeChannelSetups = remainingSetups;

                // SelectedSavedChannelSetup is left unchanged here and still refers to the removed
                // setup.
                this.savedChannelSetups = remainingSetups.Cast<ISaveChannelSetup>().ToList();




                serializer = new XmlSerializer(typeof(SavedChannelSetupCollection));
                // StreamWriter creates or truncates the file, so the previous content is fully
                // replaced.
                StreamWriter writer = new StreamWriter(this.setupFileName);
                serializer.Serialize(writer, chartChannelSetupsAll);
                writer.Close();
            }
        }

        /// <summary>
        /// Appends one new setup with a fresh Guid to the collection in the file and writes it
        /// back. When the file is missing or unreadable, it starts a new collection instead. The
        /// in-memory list is not updated.
        /// </summary>
        public void SaveChannelSetupToFile(IEnumerable<IScopeChannel> channels, string channelCollectionName)
        {

            SavedChannelSetupCollection chartChannelSetupsAll = null;
            XmlSerializer serializer = null;
            try
            {
                serializer = new XmlSerializer(typeof(SavedChannelSetupCollection));

                using (FileStream file = new FileStream(this.setupFileName, FileMode.Open))
                {
                    chartChannelSetupsAll = (SavedChannelSetupCollection)serializer.Deserialize(file);
                }
            }
            catch
            {

            }

            if (chartChannelSetupsAll == null)
            {
                chartChannelSetupsAll = new SavedChannelSetupCollection();
            }

            SavedChannelSetup chartChannelSetup = new SavedChannelSetup();
            chartChannelSetup.Name = channelCollectionName;
            chartChannelSetup.Id = Guid.NewGuid();
            // Each channel must be a ScopeChannel at run time, or Cast throws InvalidCastException
            // when ToList runs.
            chartChannelSetup.ScopeChannels = channels.Cast<ScopeChannel>().ToList();
            chartChannelSetupsAll.ScopeChannelSetups.Add(chartChannelSetup);

            serializer = new XmlSerializer(typeof(SavedChannelSetupCollection));
            StreamWriter writer = new StreamWriter(setupFileName);
            serializer.Serialize(writer, chartChannelSetupsAll);
            writer.Close();
        }
               

        /// <summary>
        /// Asks for a target file and, unless the dialog is cancelled, writes the channel setup
        /// plus one data block per channel. The i-th x list and y list belong to the i-th channel
        /// by position, so both sequences need at least as many entries as there are channels.
        /// </summary>
        public void SaveScopeData(IEnumerable<IList> xValues, IEnumerable<IList> yValues, IEnumerable<IScopeChannel> scopeChannels)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = this.scopeFileFilter;
            dlg.DefaultExt = this.scopeFileExtension;

            if (dlg.ShowDialog().GetValueOrDefault())
            {
                string scopeDataFileName = dlg.FileName;

                ScopeDataSaveObjectList scopeSaveList = new ScopeDataSaveObjectList();

                scopeSaveList.AddChannelSetup(scopeChannels);

                int i = 0;

                // The foreach casts each channel to IScopeChannel3. The channel itself is not read
                // here and only drives the index.
                foreach (IScopeChannel3 scopeChannel in scopeChannels)
                {
                    ScopeDataSaveObject chartDataSaveObject = new ScopeDataSaveObject();
                    // Time stamps are stored as TimeSpan ticks of 100 ns, so 1.5 ms becomes 15000.
                    chartDataSaveObject.xValues = xValues.ElementAt(i).Cast<TimeSpan>().Select(t => t.Ticks).ToList();
                    // Values narrow from double to float and keep about seven significant digits,
                    // so 0.123456789 is saved as roughly 0.1234568.
                    chartDataSaveObject.yValues = yValues.ElementAt(i).Cast<double>().Select(t => (float?)t).ToList();

                    scopeSaveList.Add(chartDataSaveObject);

                    i++;
                }

                XmlSerializer serializer = new XmlSerializer(typeof(ScopeDataSaveObjectList));
                StreamWriter writer = new StreamWriter(scopeDataFileName);
                serializer.Serialize(writer, scopeSaveList);
                writer.Close();
            }


        }

        /// <summary>
        /// Writes the same file format as the overload above, but each channel's points arrive as
        /// chart data objects that carry both time stamp and value.
        /// </summary>
        public void SaveScopeData(IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels, IEnumerable<IScopeChannel> scopeChannels)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = this.scopeFileFilter;
            dlg.DefaultExt = this.scopeFileExtension;

            if (dlg.ShowDialog().GetValueOrDefault())
            {
                string scopeDataFileName = dlg.FileName;

                ScopeDataSaveObjectList scopeSaveList = new ScopeDataSaveObjectList();

                scopeSaveList.AddChannelSetup(scopeChannels);

                // Each inner sequence must actually be a List of IChartDataObject, because foreach
                // casts it. Its position must also match the order of scopeChannels.
                foreach(List<IChartDataObject> scopeData in scopeDataAllChannels)
                {
                    ScopeDataSaveObject chartDataSaveObject = new ScopeDataSaveObject();

                    foreach(var data in scopeData)
                    {
                        chartDataSaveObject.xValues.Add(data.TimeStamp.Ticks);
                        chartDataSaveObject.yValues.Add(data.Value);
                    }

                    scopeSaveList.Add(chartDataSaveObject);
                }

                XmlSerializer serializer = new XmlSerializer(typeof(ScopeDataSaveObjectList));
                StreamWriter writer = new StreamWriter(scopeDataFileName);
                serializer.Serialize(writer, scopeSaveList);
                writer.Close();
            }


        }

        /// <summary>
        /// Reverses SaveScopeData by letting the user pick a trace file and rebuilding one list of
        /// points per stored channel. On cancel the file name stays empty and both results are
        /// empty lists.
        /// </summary>
        public IEnumerable<IScopeChannel2> ReadScopeDataFromFile(out IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels,out string scopeDataFileName)
        {

            scopeDataFileName = string.Empty;
            List<IScopeChannel2> scopeSetupChannels = new List<IScopeChannel2>();
            // Created as a concrete List of Lists so that each channel's points can be added
            // through a cast below.
            scopeDataAllChannels = new List<List<IChartDataObject>>();

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = this.scopeFileFilter;
            dlg.DefaultExt = this.scopeFileExtension;

            if (dlg.ShowDialog().GetValueOrDefault())
            {
                scopeDataFileName = dlg.FileName;

                ScopeDataSaveObjectList scopeSaveList;
                XmlSerializer deserializer = new XmlSerializer(typeof(ScopeDataSaveObjectList));

                FileStream file = new FileStream(scopeDataFileName, FileMode.Open);

                // On any failure while reading, the catch only closes the file. The method then
                // returns whatever was filled in before the failure, which may be the channel list
                // with partial data or no data.
                try
                {
                    scopeSaveList = (ScopeDataSaveObjectList)deserializer.Deserialize(file);
                    file.Close();

                    scopeSetupChannels = scopeSaveList.ScopeChannels.Cast<IScopeChannel2>().ToList();


                    foreach (ScopeDataSaveObject scopeDataSingleChannel in scopeSaveList.ScopeDataList)
                    {                        
                        List<IChartDataObject> channelData = new List<IChartDataObject>();

                        // The count of x values drives the loop, so each block's y list must have
                        // at least as many entries.
                        for (int i = 0; i < scopeDataSingleChannel.xValues.Count; i++)
                        {
                            IChartDataObject chartDataObject = new ChartDataObject();
                            // Converts ticks back to a TimeSpan, the inverse of the save step, so
                            // 15000 becomes 1.5 ms.
                            chartDataObject.TimeStamp = new TimeSpan(scopeDataSingleChannel.xValues[i]);
                            chartDataObject.Value = scopeDataSingleChannel.yValues[i];

                            channelData.Add(chartDataObject);
                        }

                        ((List<List<IChartDataObject>>)scopeDataAllChannels).Add(channelData);
                    }
                }
                catch
                {
                    file.Close();
                }
            }

            return scopeSetupChannels;


        }
    }
}
