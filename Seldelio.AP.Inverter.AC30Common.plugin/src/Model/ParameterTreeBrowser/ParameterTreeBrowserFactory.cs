using Seldelio.AP.Inverter.AC30Common.plugin.View;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
using Seldelio.AP.Common;
using Seldelio.Common.Localisation;
using Seldelio.AP.Common.ParameterTreeBrowser;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.ParameterTreeBrowser
{
    /// <summary>
    /// Hands every browser the same parameter set provider given at construction.
    /// </summary>
    public class ParameterTreeBrowserFactory : IParameterTreeBrowserFactory
    {
        IParameterSetProvider parameterSetProvider;
        public ParameterTreeBrowserFactory(IParameterSetProvider parameterSetProvider)
        {
            this.parameterSetProvider = parameterSetProvider;
        }

        public IParameterTreeBrowser CreateParameterTreeBrowser()
        {
            return new ParameterTreeBrowser(parameterSetProvider);
        }
    }
}
