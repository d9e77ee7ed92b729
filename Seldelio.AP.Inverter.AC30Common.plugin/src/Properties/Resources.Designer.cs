namespace Seldelio.AP.Inverter.AC30Common.plugin.Properties
{
    /// <summary>
    /// The resources of the plug-in, from Resources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Seldelio.AP.Inverter.AC30Common.plugin.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>The EtherCAT ESI file with the placeholders the generator fills.</summary>
        internal static string EtherCatEsiFileTemplate_xml => ResourceManager.GetString("EtherCatEsiFileTemplate_xml", Culture);

        /// <summary>The special scope variables: drive values the scope records that are no parameters.</summary>
        internal static string SpecialScopeVariables_xml => ResourceManager.GetString("SpecialScopeVariables_xml", Culture);
    }
}
