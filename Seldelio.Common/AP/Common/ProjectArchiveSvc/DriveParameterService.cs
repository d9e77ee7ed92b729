using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace Seldelio.AP.Common.ProjectArchiveSvc
{
    /// <summary>Reads and writes the parameters of a drive, addressed by its IP address and the parameter tags.</summary>
    public partial interface IDriveParameterService
    {
        IParameterNameInfo GetParameterNameInfo(IPAddress ipaddress, long tag);

        IParameterValueInfo GetParameterValueInfo(IPAddress ipaddress, long tag);

        void SetParameterValue(IPAddress ipaddress, long tag, string value);
    }

    public partial interface IDriveParameterService1 : IDriveParameterService
    {
        /// <summary>The drive's menus: nested "menu" elements holding "parameter" elements (name, pno, type).</summary>
        XmlDocument GetDriveMenus(IPAddress ipaddress);
    }

    public partial interface IDriveParameterService2 : IDriveParameterService1
    {
        /// <summary>One entry per requested tag, in the order of the tags.</summary>
        IParameterNameInfoCollection GetParameterNameInfos(IPAddress ipaddress, List<long> tagList);
    }

    public partial interface IDriveParameterService3 : IDriveParameterService2
    {
        IParameterValueInfo GetEnumParameterValueInfoInEnglish(IPAddress ipaddress, long tag);
    }

    /// <summary>The name, type and units of a drive parameter, by its tag (PNO).</summary>
    public interface IParameterNameInfo
    {
        string Name { get; set; }

        long PNO { get; set; }

        string Type { get; set; }

        string Units { get; set; }
    }

    public interface IParameterNameInfo1 : IParameterNameInfo
    {
        /// <summary>False for a placeholder of a tag the drive does not know.</summary>
        bool ValidTag { get; set; }
    }

    public interface IParameterNameInfoCollection
    {
        List<IParameterNameInfo1> ParameterList { get; }
    }

    /// <summary>The current value of a drive parameter as text, with its tag (PNO) and units.</summary>
    public interface IParameterValueInfo
    {
        long PNO { get; set; }

        string Units { get; set; }

        string Value { get; set; }
    }

    public interface IParameterValueInfo1 : IParameterValueInfo
    {
        /// <summary>False for a placeholder of a tag the drive does not know.</summary>
        bool ValidTag { get; set; }
    }

    public interface IParameterValueInfo2 : IParameterValueInfo1
    {
    }

    public interface IParameterValueInfoCollection
    {
        List<IParameterValueInfo1> ParameterList { get; }
    }
}
