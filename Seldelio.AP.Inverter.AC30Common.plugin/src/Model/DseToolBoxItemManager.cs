using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using Seldelio.AP.Common;
using Seldelio.AP.Common.SoftParameters;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public partial class DseToolBoxItemManager : IDseToolBoxItemManager
    {
        /// <summary>
        /// Supplies the data elements that toolbox items with IsParameter are matched to by
        /// ParameterTag.
        /// </summary>
        private IParameterSetProvider parameterSetProvider;

        private List<IDseToolBoxItem> dseToolBoxItems = new List<IDseToolBoxItem>();

        public DseToolBoxItemManager(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;
            GetDseToolBoxItemsFromXml();

        }

        /// <summary>
        /// Only a root element named "dsetoolboxitems" is handled, compared case-insensitively. Any
        /// failure is swallowed, which can leave the list cleared or only partly linked.
        /// </summary>
        private void AddDseToolBoxItems(XElement xmlFragment)
        {
            if (xmlFragment.Name.LocalName.ToLowerInvariant() == "dsetoolboxitems")
            {
                try
                {
                    var dseToolboxitems = (DseToolBoxItems)NetSerialization.Deserialize(typeof(DseToolBoxItems), xmlFragment);
                    // Cleared only after deserialization succeeds, so a bad fragment that throws
                    // keeps the earlier items.
                    this.dseToolBoxItems.Clear();

                    foreach (var dseToolboxitem in dseToolboxitems)
                    {
                        this.dseToolBoxItems.Add(dseToolboxitem);
                    }

                    foreach (var dseToolBoxItem in this.dseToolBoxItems)
                    {
                        if (dseToolBoxItem.IsParameter)
                        {
                            // The first data element with a matching ParameterId is used. With no
                            // match, DataElementNode is left unset.
                            var parameter =
                                this.parameterSetProvider.GetDataElements()
                                    .Where(p => p.ParameterId == dseToolBoxItem.ParameterTag)
                                    .FirstOrDefault();
                            if (parameter != null)
                            {
                                // Link up with the parameter since we couldnt during deserialisation
                                dseToolBoxItem.DataElementNode = parameter;
                            }
                        }
                    }

                    // Setup the Hierarchy ready for using a Menu Item from a Dse
                    SetupMenuHierarchy();

                }
                catch
                { }
            }
        }

        /// <summary>
        /// Top-level items have ParentId -1. Children are added in Index order, depth first.
        /// </summary>
        private void SetupMenuHierarchy()
        {
            var topLevelItems = (this.dseToolBoxItems.Where(m => m.ParentId == -1).OrderBy(o => o.Index)).ToList();
            foreach (var dseToolBoxItem in topLevelItems)
            {
                this.GetChildren(dseToolBoxItem);
            }
        }

        /// <summary>
        /// Adds children to the Children list without clearing it, so running this again on the
        /// same items would add duplicates. A cycle in the ParentId links would recurse forever.
        /// </summary>
        private void GetChildren(IDseToolBoxItem parentDseToolBoxItem)
        {
            var children = (this.dseToolBoxItems.Where(m => m.ParentId == parentDseToolBoxItem.Id).OrderBy(o => o.Index)).ToList();
            foreach (var child in children)
            {
                parentDseToolBoxItem.Children.Add(child);
                GetChildren(child);
            }
        }

        public List<IDseToolBoxItem> DseToolBoxItems
        {
            get { return this.dseToolBoxItems; }
        }

        public List<IDseToolBoxItem> TopLevelDseToolBoxItems
        {
            get
            {
                // A new filtered and sorted list is built on every read.
                return this.dseToolBoxItems.Where(mi => mi.ParentId == -1).OrderBy(o => o.Index).ToList();
            }

        }


        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            this.parameterSetProvider = null;
        }
    }
}
