// Stand-in for the host IDE's SDK (_3S.CoDeSys.DeviceObject): the section tree of a device's
// parameter set (top-level sections, subsections, section ids) as the device description nests
// it, and the later parameter interface.
using System.Collections.Generic;

namespace _3S.CoDeSys.DeviceObject
{
    public partial interface IParameterSet
    {
        /// <summary>The sections that stand in no other section, in description order.</summary>
        IEnumerable<IParameterSection> GetTopLevelSections();
    }

    public interface IParameterSection2 : IParameterSection
    {
        /// <summary>The sections directly below this one, in description order.</summary>
        IEnumerable<IParameterSection> SubSections { get; }
    }

    public partial interface IParameterSection3 : IParameterSection2
    {
        /// <summary>The section's number, unique in its parameter set.</summary>
        int Id { get; }
    }

    public interface IParameter9 : IParameter6
    {
    }

    public interface IParameter16 : IParameter10
    {
    }

    public partial class Parameter : IParameter16
    {
    }

    public partial class ParameterSection
    {
        internal readonly List<IParameterSection> subSections = new List<IParameterSection>();

        public int Id { get; set; }

        public IEnumerable<IParameterSection> SubSections => subSections;
    }

    public partial class ParameterSet
    {
        private readonly List<IParameterSection> topLevelSections = new List<IParameterSection>();
        private int sectionCount;

        /// <summary>Numbers the section and puts it below its parent section, or at the top.</summary>
        public void AddSection(ParameterSection section)
        {
            section.Id = sectionCount++;
            if (section.Section is ParameterSection parent)
            {
                parent.subSections.Add(section);
            }
            else
            {
                topLevelSections.Add(section);
            }
        }

        public IEnumerable<IParameterSection> GetTopLevelSections()
        {
            return topLevelSections;
        }
    }
}
