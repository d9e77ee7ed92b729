using System;
using System.IO;
using System.Net;
using System.Text;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc
{
    /// <summary>
    /// Builds HTTP clients for talking to drives on the local network.
    /// </summary>
    internal class HttpFactory
    {
        /// <summary>
        /// Each request uses a fresh connection and fails after 2 seconds, so one unreachable drive
        /// cannot hold up a scan for long.
        /// </summary>
        internal static HttpWebRequest CreateGet(Uri uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";
            request.KeepAlive = false;
            request.Timeout = 2000;
         // With no proxy, the request skips proxy auto-detection and goes straight to the drive on
         // the LAN.
         request.Proxy = null;
            return request;
        }

        internal static WebClient CreateWebClient()
        {
            WebClient webClient = new WebClient();
         webClient.Proxy = null; //We need this to speed up the web calls
            webClient.Encoding = Encoding.UTF8;
            return webClient;
        }
    }
}
