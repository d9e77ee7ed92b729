using _3S.CoDeSys.DeviceObject;

namespace Seldelio.AP.Common
{
    /// <summary>
    /// One parameter of the device's parameter set, as the tool shows and edits it.
    /// </summary>
    public interface IDataElementNode
    {
        IDataElement2 DataElement { get; }

        object Value { get; set; }

        int? Precision { get; }
    }

    public interface IDataElementNode1 : IDataElementNode
    {
    }

    public interface IDataElementNode2 : IDataElementNode1
    {
    }

    public interface IDataElementNode3 : IDataElementNode2
    {
    }

    public interface IDataElementNode4 : IDataElementNode3
    {
    }

    public interface IDataElementNode5 : IDataElementNode4
    {
        object ValueToWrite { get; set; }

        bool IsBitfield { get; }

        bool IsIpAddress { get; }
    }

    public interface IDataElementNode6 : IDataElementNode5
    {
    }
}
