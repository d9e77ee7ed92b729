// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.SystemInstances): the host's single instances
// of its managers, as the stand-in host sets them up.
using _3S.CoDeSys.Core.LanguageModel;

namespace _3S.CoDeSys.Core
{
    public static class SystemInstances
    {
        public static ILanguageModelManager LanguageModelMgr { get; } = new LanguageModelManager();
    }
}
