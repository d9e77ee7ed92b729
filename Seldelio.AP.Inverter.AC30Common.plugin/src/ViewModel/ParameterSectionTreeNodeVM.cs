/*
 * Tree node for a parameter section that stores the given name and id under a parent node and
 * reports its node type.
 */
using Seldelio.AP.Common.ParameterTreeBrowser;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    public class ParameterSectionTreeNodeVM : TreeNodeVM
    {
        public ParameterSectionTreeNodeVM(string name, int id, ITreeNode parentTreeNode) : base(id, parentTreeNode)
        {
            Name = name;
        }

        public override string NodeType => "ParameterSectionTreeNodeVM";
    }
}
