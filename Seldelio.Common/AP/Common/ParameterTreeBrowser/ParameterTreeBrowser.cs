using System;
using System.Collections.Generic;

namespace Seldelio.AP.Common.ParameterTreeBrowser
{
    /// <summary>
    /// A node of the parameter tree: a section or a parameter, with its children and its parent.
    /// </summary>
    public interface ITreeNode
    {
        List<ITreeNode> Children { get; }

        int Id { get; }

        bool IsExpanded { get; set; }

        string Name { get; set; }

        string NodeType { get; }

        ITreeNode ParentNode { get; }

        bool ShowTreeItem { get; set; }

        void Add(ITreeNode treeNode);
    }

    /// <summary>
    /// A parameter chosen in the parameter tree.
    /// </summary>
    public interface IParameterTreeNode : ITreeNode
    {
        string ParameterDefault { get; }

        string ParameterDescription { get; }

        string ParameterName { get; }

        long ParameterTag { get; }

        string ParameterType { get; }

        string ParameterUnits { get; }

        string ParameterViewLevel { get; }
    }

    /// <summary>
    /// Lets the user pick parameters from a parameter set.
    /// </summary>
    public interface IParameterTreeBrowser
    {
        IParameterTreeNode BrowseForParameterMapping(IDataElementNode6 prefParameter, long preselectedMappedTag = -1);

        IParameterTreeNode BrowseForParameter(string browserTitle, long preselectedTag = -1);

        IParameterTreeNode BrowseForParameter(string browserTitle, bool showAllParameters, bool hideReadOnlyParameters, bool isModbusMapping, long preselectedTag = -1);

        /// <summary>Hands each parameter the user adds to the handler, as its sender.</summary>
        void BrowseForParameter(string browserTitle, EventHandler eventHandler, long preselectedTag = -1);
    }

    /// <summary>
    /// Creates parameter tree browsers over one parameter set.
    /// </summary>
    public interface IParameterTreeBrowserFactory
    {
        IParameterTreeBrowser CreateParameterTreeBrowser();
    }
}
