using System.Collections.Generic;

namespace Seldelio.AP.Common.Plugin
{
    /// <summary>
    /// What an about box shows: the application and the installed Seldelio plug-ins.
    /// </summary>
    public class CommonAboutBoxModel
    {
        public string ApplicationName { get; set; }

        public string ApplicationDetails { get; set; }

        public List<stringPair> Components { get; } = new List<stringPair>();
    }

    /// <summary>
    /// A line of the about box and its detail text.
    /// </summary>
    public class stringPair
    {
        public string Message { get; set; }

        public string Detail { get; set; }
    }
}
