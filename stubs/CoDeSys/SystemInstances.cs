// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.SystemInstances): the host's single instances
// of its managers, as the stand-in host sets them up.
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Options;

namespace _3S.CoDeSys.Core
{
    public static partial class SystemInstances
    {
        public static IEngine Engine { get; } = new HostEngine();

        public static IObjectManager ObjectMgr { get; } = new ObjectManager();

        public static ILanguageModelManager22 LanguageModelMgr { get; } = new LanguageModelManager();

        public static IOnlineManager OnlineMgr { get; } = new OnlineManager();

        public static IOnlineManager OnlineMgrOrNull => OnlineMgr;

        public static IOptionStorage OptionStorage { get; } = new Options.OptionStorage();
    }
}
