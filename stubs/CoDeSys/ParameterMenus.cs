// Stand-in for the host IDE's SDK (_3S.CoDeSys.DeviceObject): the parts of parameters and their
// sections that the drive's menus are built from (section ids and subsections).
using System.Collections;
using System.Collections.Generic;

namespace _3S.CoDeSys.DeviceObject
{
    public interface IParameter9 : IParameter6
    {
    }

    public partial interface IParameterSection3
    {
        /// <summary>The section's id, unique among the sections.</summary>
        int Id { get; }

        /// <summary>The sections that stand directly in this one.</summary>
        IEnumerable SubSections { get; }
    }

    public partial class ParameterSection
    {
        private static int lastId;

        public int Id { get; } = ++lastId;

        public List<ParameterSection> SubSections { get; } = new List<ParameterSection>();

        IEnumerable IParameterSection3.SubSections => SubSections;
    }
}
