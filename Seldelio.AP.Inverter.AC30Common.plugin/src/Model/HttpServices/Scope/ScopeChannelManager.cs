using Microsoft.Win32;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.Scope;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope
{
    /// <summary>
    /// Maps drive parameters onto scope channels of one drive, reached through the parameter
    /// service at the drive's IP address, and reads back each channel's name, units and type.
    /// </summary>
    public class ScopeChannelManager : IScopeChannelManager
    {
        private IDriveParameterService2 parameterSvc;
        private IPAddress parentDriveIpAddress;
        /// <summary>
        /// Tags 1158 to 1164 are not read anywhere in this class; channel tag lists are always
        /// fetched fresh from the drive with tag 1156.
        /// </summary>
        private List<long> channelAddressTags = new List<long>
        {
            1158L,
            1159L,
            1160L,
            1161L,
            1162L,
            1163L,
            1164L,
        };
        /// <summary>
        /// Colors are picked by channel index, so index 13 gets Turquoise and the list gives
        /// distinct entries for indexes 0 to 15 only.
        /// </summary>
        private List<Color> channelColors = new List<Color>
        {
            Colors.Red, Colors.Blue, Colors.Green, Colors.Purple, Colors.Brown, Colors.Orange, Colors.Violet, Colors.Pink,
            Colors.Red, Colors.Blue, Colors.Green, Colors.Purple, Colors.Brown, Colors.Turquoise, Colors.Orange, Colors.Pink
        };
        private string parentDriveName;

        public ScopeChannelManager(IDriveParameterService2 parameterSvc, IPAddress parentDriveIpAddress, string parentDriveName)
        {
            this.parameterSvc = parameterSvc;
            this.parentDriveIpAddress = parentDriveIpAddress;
            this.parentDriveName = parentDriveName;
        }

        /// <summary>
        /// Writes a fixed eight-element list to parameter 1147, with 0 first and 62 in every other
        /// position.
        /// </summary>
        public void SetScopeChannelsToADDRESS_OSC()
        {
            SetParameterValue(parentDriveIpAddress, 1147L, "{0,62,62,62,62,62,62,62}");                                 // Set scope setup parameter
        }

        /// <summary>
        /// channelNo is used as a zero-based position in the tag list read from the drive, so it
        /// must be less than the number of tags that list holds.
        /// </summary>
        public IScopeChannel SetChannel(IEnumerable<IScopeChannel> scopeChannels, uint channelNo, long parameterTag)
        {

            // Reads the full current list so that only one position changes and the other channels
            // keep their parameters when the whole list is written back.
            List<long> channelAddressTags = this.GetChannelTagsFromDrive();
            channelAddressTags[(int)channelNo] = parameterTag;

            // Builds the brace-wrapped, comma-separated form the drive expects, for example tags
            // 5, 12 and 7 give "{5,12,7}".
            var scopeChannelTagsString = "{" + channelAddressTags.Select(t => t.ToString()).Aggregate((i, j) => i + "," + j) + "}";

            this.SetParameterValue(parentDriveIpAddress, 1156L, scopeChannelTagsString);

            // Returns null when no channel in the collection has this number or it does not
            // implement IScopeChannel3.
            IScopeChannel3 scopeChannel = scopeChannels.Where(c => c.ChannelNo == channelNo).FirstOrDefault() as IScopeChannel3;

            // Reads the list again rather than trusting parameterTag, so the channel shows the tag
            // the drive actually stored after the write.
            channelAddressTags = this.GetChannelTagsFromDrive();
            uint newParameterTag = (uint)channelAddressTags[(int)channelNo];
            SetNameUnitsAndType(parentDriveIpAddress, scopeChannel, newParameterTag, true);

            return scopeChannel;
        }

        /// <summary>
        /// Trims or extends the list in place to newChannelCount, removing from the end so the
        /// remaining channels keep their indexes, then refreshes every channel from the drive.
        /// </summary>
        public List<IScopeChannel> UpdateScopeChannelsFromDrive(List<IScopeChannel> scopeChannels, uint newChannelCount)
        {

            int currentChannelCount = scopeChannels.Count;
            int requestedChannelCount = (int)newChannelCount;
            // Remove any extra channels in the collection
            for(;currentChannelCount > requestedChannelCount; currentChannelCount = scopeChannels.Count)
            {
                scopeChannels.RemoveAt(scopeChannels.Count - 1);
            }

            // Add new scope channels to the list
            for (int i = currentChannelCount; i < requestedChannelCount; i++)
            {
                // New channels take their index and color from their list position, so for a count
                // of 3 they get indexes 0, 1 and 2.
                IScopeChannel3 scopeChannel = new ScopeChannel();
                scopeChannel.ParentDriveName = this.parentDriveName;
                scopeChannel.Index = (uint)i;
                scopeChannel.Color = channelColors[i];
                scopeChannels.Add(scopeChannel);
            }


            // update parameter of the scope channels in the list
            UpdateChannelParametersFromDrive(scopeChannels.Cast<IScopeChannel3>());
            // Returns the same list instance that was passed in, now modified.
            return scopeChannels;
        }

        /// <summary>
        /// Tags and name information are indexed by ChannelNo, so each channel number must be a
        /// valid position in the drive's tag list.
        /// </summary>
        private void UpdateChannelParametersFromDrive(IEnumerable<IScopeChannel3> scopeChannels)
        {
            var channelTagList = this.GetChannelTagsFromDrive();

            // Update channel tags
            foreach (IScopeChannel2 channel in scopeChannels)
            {
                channel.ParameterTag = (uint)channelTagList[(int)channel.ChannelNo];
            }
            // Fetches name information for all tags in one request; ParameterList is expected in
            // the same order as channelTagList.
            IParameterNameInfoCollection parameterNameInfos = this.parameterSvc.GetParameterNameInfos(this.parentDriveIpAddress, channelTagList);

            foreach (IScopeChannel2 channel in scopeChannels)
            {
                // A failure for one channel is swallowed so the remaining channels still get
                // updated; that channel keeps its previous name, units and type.
                try
                {
                    channel.Name = parameterNameInfos.ParameterList[(int)channel.ChannelNo].Name;
                    channel.Units = parameterNameInfos.ParameterList[(int)channel.ChannelNo].Units;
                    channel.ParameterType = parameterNameInfos.ParameterList[(int)channel.ChannelNo].Type;
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// Pulls every run of digits out of the value of parameter 1156, so "{0,12,7}" gives 0, 12
        /// and 7; the braces and commas are ignored.
        /// </summary>
        private List<long> GetChannelTagsFromDrive()
        {
            string scopeChannelTags = this.GetParameterValue(this.parentDriveIpAddress, 1156L);

            Regex regex = new Regex("[0-9]+");
            var matches = regex.Matches(scopeChannelTags);

            // long.Parse throws OverflowException for a digit run longer than a long can hold.
            return matches.Cast<Match>().Select(m => m.Value).Select(c => long.Parse(c)).ToList();
        }

        private string GetParameterValue(IPAddress ipAddress, long tag)
        {
            IParameterValueInfo parameterInfo = this.parameterSvc.GetParameterValueInfo(ipAddress, tag);

            return parameterInfo.Value;
        }

        /// <summary>
        /// A null value is skipped and nothing is written to the drive.
        /// </summary>
        private void SetParameterValue(IPAddress parentDriveIpAddress, long tag, object value)
        {
            if (value != null)
            {
                this.parameterSvc.SetParameterValue(parentDriveIpAddress, tag, value.ToString());
            }
        }

        /// <summary>
        /// For percentage parameters, when requested, autoscaling is turned off and the range is
        /// fixed at -110 to 110; otherwise autoscaling is on and the channel keeps its current min
        /// and max.
        /// </summary>
        private void SetNameUnitsAndType(IPAddress ipAddress, IScopeChannel3 channel, uint parameterTag, bool autoSetMinMaxForPercentageParameters = false)
        {
            IParameterNameInfo nameInfo = parameterSvc.GetParameterNameInfo(ipAddress, parameterTag);
            bool autoScale = true;
            double min = channel.Min;
            double max = channel.Max;
            if (autoSetMinMaxForPercentageParameters && nameInfo.Units == "%")
            {
                autoScale = false;
                min = -110;
                max = 110;

            }
            channel.UpdateChannel(parameterTag, nameInfo.Name, nameInfo.Units, channel.Color, autoScale, max, min, nameInfo.Type, channel.LineWidth);
        }

        public void UpdateChannelSetup(IEnumerable<IScopeChannel> currentScopeChannels, IEnumerable<IScopeChannel> newScopeChannels)
        {
            // A leading 0 is added before the new tags, so channel tags 12 and 7 are written as
            // "{0,12,7}".
            string scopeChannelTags = "{0," + string.Join(",", newScopeChannels.Select(s => s.ParameterTag.ToString())) + "}";
            SetParameterValue(this.parentDriveIpAddress, 1156L, scopeChannelTags);

            foreach (IScopeChannel3 newChannel in newScopeChannels)
            {
                // Each new channel's Index selects the current channel it overwrites, so every
                // index must exist in currentScopeChannels.
                IScopeChannel3 currentChannel = (IScopeChannel3)currentScopeChannels.ElementAt((int)newChannel.Index);
                currentChannel.UpdateChannel(newChannel.ParameterTag, newChannel.Name, newChannel.Units, newChannel.Color, newChannel.AutoScale, newChannel.Max, newChannel.Min, newChannel.ParameterType, newChannel.LineWidth);
            }

        }

    }
}
