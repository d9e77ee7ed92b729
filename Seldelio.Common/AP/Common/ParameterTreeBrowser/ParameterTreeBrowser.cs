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

        string ParameterType { get; }

        string ParameterUnits { get; }
    }

    /// <summary>
    /// Lets the user pick parameters from a parameter set.
    /// </summary>
    public interface IParameterTreeBrowser
    {
    }

    /// <summary>
    /// Creates parameter tree browsers over one parameter set.
    /// </summary>
    public interface IParameterTreeBrowserFactory
    {
    }
}
