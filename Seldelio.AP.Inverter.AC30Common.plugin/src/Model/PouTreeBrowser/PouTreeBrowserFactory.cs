using _3S.CoDeSys.ApplicationObject;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.PouTreeBrowser
{
    public class PouTreeBrowserFactory : AP.Common.PouTreeBrowser.IPouTreeBrowserFactory
    {
        public PouTreeBrowserFactory()
        { }

        /// <summary>
        /// Each call creates a new browser bound to the given application object; no instance is
        /// shared.
        /// </summary>
        public AP.Common.PouTreeBrowser.IPouTreeBrowser CreatePouTreeBrowser(IApplicationObject applicationObject)
        {
            return new PouTreeBrowser(applicationObject);
        }
    }
}
