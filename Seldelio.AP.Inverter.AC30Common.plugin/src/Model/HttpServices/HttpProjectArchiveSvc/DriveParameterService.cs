using Seldelio.AP.Common.ProjectArchiveSvc;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc
{
    /// <summary>
    /// Reads and writes a drive's parameters through the drive's web server. The drive answers the
    /// names and the values of the tags asked for as JSON ({"Parameters":[...]}, the fields of
    /// ParameterNameInfo and ParameterValueInfo) and its menus as XML.
    /// </summary>
    public class DriveParameterService : IDriveParameterService3
    {
        #region Fields

        private string GET_NAMES = "http://{0}:8080/param.js?pno={1}";
        private string GET_VALUES = "http://{0}:8080/value.js?pno={1}";
        private string GET_VALUES_IN_ENGLISH = "http://{0}:8080/value.js?pno={1}&lang=eng";
        private string SET_VALUE = "http://{0}:8080/set.js?pno={1}&value={2}";
        private string GET_MENUS = "http://{0}:8080/menus.xml";

        #endregion

        #region Methods

        public IParameterNameInfo GetParameterNameInfo(IPAddress ipaddress, long tag)
        {
            return GetParameterNameInfos(ipaddress, new List<long> { tag }).ParameterList.First();
        }

        /// <summary>A tag the drive does not know comes back as an invalid placeholder, in its place.</summary>
        public IParameterNameInfoCollection GetParameterNameInfos(IPAddress ipaddress, List<long> tagList)
        {
            ParameterNameInfoCollection answer = Request<ParameterNameInfoCollection>(string.Format(GET_NAMES, ipaddress, string.Join(",", tagList)));
            ParameterNameInfoCollection parameters = new ParameterNameInfoCollection();
            foreach (long tag in tagList)
            {
                parameters.ParameterList.Add(answer.GetParameter(tag));
            }
            return parameters;
        }

        public IParameterValueInfo GetParameterValueInfo(IPAddress ipaddress, long tag)
        {
            return Request<ParameterValueInfoCollection>(string.Format(GET_VALUES, ipaddress, tag)).GetParameter(tag);
        }

        /// <summary>The value of an enumerated parameter as its English text, whatever the drive's language.</summary>
        public IParameterValueInfo GetEnumParameterValueInfoInEnglish(IPAddress ipaddress, long tag)
        {
            return Request<ParameterValueInfoCollection>(string.Format(GET_VALUES_IN_ENGLISH, ipaddress, tag)).GetParameter(tag);
        }

        public void SetParameterValue(IPAddress ipaddress, long tag, string value)
        {
            using (WebClient webClient = HttpFactory.CreateWebClient())
            {
                webClient.DownloadString(string.Format(SET_VALUE, ipaddress, tag, HttpUtility.UrlEncode(value)));
            }
        }

        /// <summary>The drive's menus: nested "menu" elements holding "parameter" elements (name, pno, type).</summary>
        public XmlDocument GetDriveMenus(IPAddress ipaddress)
        {
            XmlDocument doc = new XmlDocument();
            using (WebClient webClient = HttpFactory.CreateWebClient())
            {
                doc.LoadXml(webClient.DownloadString(string.Format(GET_MENUS, ipaddress)));
            }
            return doc;
        }

        private static T Request<T>(string address)
        {
            using (WebClient webClient = HttpFactory.CreateWebClient())
            {
                return new JavaScriptSerializer().Deserialize<T>(webClient.DownloadString(address));
            }
        }

        #endregion
    }
}
