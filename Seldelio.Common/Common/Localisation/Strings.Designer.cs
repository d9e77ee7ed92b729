namespace Seldelio.Common.Localisation
{
    /// <summary>
    /// The localised texts of the tool, from Strings.resx.
    /// </summary>
    public class Strings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Seldelio.Common.Localisation.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Channel => ResourceManager.GetString("Channel", Culture);

        public static string Enable => ResourceManager.GetString("Enable", Culture);

        public static string AddParameterMapping => ResourceManager.GetString("AddParameterMapping", Culture);

        public static string Close => ResourceManager.GetString("Close", Culture);

        public static string DeleteAreYouSure => ResourceManager.GetString("DeleteAreYouSure", Culture);

        public static string Motor => ResourceManager.GetString("Motor", Culture);

        public static string NotAValidNumber => ResourceManager.GetString("NotAValidNumber", Culture);

        public static string OutOfLimits => ResourceManager.GetString("OutOfLimits", Culture);

        public static string Scope => ResourceManager.GetString("Scope", Culture);

        public static string SeldelioEditor_PageName => ResourceManager.GetString("SeldelioEditor_PageName", Culture);

        public static string SeldelioFennotor => ResourceManager.GetString("SeldelioFennotor", Culture);

        public static string TimeFormatError => ResourceManager.GetString("TimeFormatError", Culture);
    }
}
