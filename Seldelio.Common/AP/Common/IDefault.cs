using System.Collections.Generic;

namespace Seldelio.AP.Common
{
    /// <summary>
    /// The default values that a parent parameter's value gives its children.
    /// </summary>
    public interface IDefault
    {
        int ParentTag { get; set; }

        string ParentName { get; set; }

        int ColumnCount { get; set; }

        List<IChildValues> ChildValuesList { get; set; }

        IParentValues ParentValues { get; set; }

        IDataElementNode ParentParameter { get; set; }
    }

    /// <summary>
    /// The values a parent parameter can take, in column order.
    /// </summary>
    public interface IParentValues
    {
        List<object> Values { get; }
    }

    /// <summary>
    /// The value one child parameter takes for each value of its parent.
    /// </summary>
    public interface IChildValues
    {
        int ChildTag { get; set; }

        string ChildName { get; set; }

        string ChildType { get; set; }

        string ChildValueList { get; set; }

        Dictionary<object, object> ParentChildLookup { get; }

        IDataElementNode ChildParameter { get; set; }

        bool PopulateParentChildLookup(IParentValues parentValues);

        void SetValue(object parentValue);
    }

    public interface IChildValues1 : IChildValues
    {
        void SetValueToWrite(object parentValue);
    }
}
