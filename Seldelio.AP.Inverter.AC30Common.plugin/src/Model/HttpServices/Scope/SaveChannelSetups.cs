using Seldelio.AP.Common.Scope;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope
{
    /// <summary>
    /// One named channel setup; Id, not Name, identifies it when deleting.
    /// </summary>
    [Serializable]
    public class SavedChannelSetup : ISaveChannelSetup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<ScopeChannel> ScopeChannels { get; set; }
        /// <summary>
        /// Excluded from XML because it is derived from ScopeChannels and builds a new list on
        /// every get.
        /// </summary>
        [XmlIgnore]
        public List<IScopeChannel2> ScopeChannelList
        {
            get
            {
                return this.ScopeChannels.Cast<IScopeChannel2>().ToList();
            }
        }

        public SavedChannelSetup()
        {
            this.ScopeChannels = new List<ScopeChannel>();
        }
    }
    
    [Serializable]
    public class SavedChannelSetupCollection
    {
        public List<SavedChannelSetup> ScopeChannelSetups {
            get { return scopeChannelSetups; }
            set { scopeChannelSetups = value; }
        }
        /// <summary>
        /// Starts as an empty list so new collections can be added to straight away.
        /// </summary>
        List<SavedChannelSetup> scopeChannelSetups = new List<SavedChannelSetup>();
    }
    

}
