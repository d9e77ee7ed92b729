using System.Linq;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    public partial class ParameterDefaultsManager
    {
        /// <summary>
        /// Reads the Defaults fragment of the device.
        /// </summary>
        private void GetDefaultsFromXml()
        {
            foreach (var fragment in CustomItemFragments.Get(parameterSetProvider.GetDevice(false), "defaults"))
            {
                AddDefaults(fragment);
            }
        }

        /// <summary>
        /// Gives each child parameter the default value that goes with the current value of its
        /// parent, so that a child left at its default follows the parent.
        /// </summary>
        internal void SetDataElementDefaultValues()
        {
            foreach (IDefault defaultSet in Defaults)
            {
                if (defaultSet.ParentParameter == null)
                    continue;
                object parentValue = defaultSet.ParentParameter.IsEnum
                    ? defaultSet.ParentParameter.GetEnumIndex(defaultSet.ParentParameter.Value)
                    : defaultSet.ParentParameter.Value?.ToString();
                foreach (IChildValues childValue in defaultSet.ChildValuesList.Where(c => c.ChildParameter != null))
                {
                    object childDefault;
                    if (parentValue != null && childValue.ParentChildLookup.TryGetValue(parentValue, out childDefault))
                    {
                        childValue.ChildParameter.DataElement.DefaultValue = childDefault?.ToString();
                    }
                }
            }
        }
    }
}
