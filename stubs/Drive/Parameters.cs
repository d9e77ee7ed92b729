// Stand-in for the AC30 drive's web side: its parameters, named and valued as the drive's web
// pages give them. param.js?pno=1,2 answers their names, types, units and enumeration texts,
// value.js?pno=1,2 their values (with &lang=eng, an enumeration value as its English text),
// set.js?pno=1&value=x writes one, menus.xml lists them in one menu. All as the drive keeps them.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace Seldelio.Stubs.Drive
{
    /// <summary>A parameter of the drive: its name, type, units, enumeration texts (by value) and value.</summary>
    public class DriveParameter
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Units { get; set; } = string.Empty;

        public Dictionary<string, string> Enums { get; set; }

        public string Value { get; set; }
    }

    public partial class Drive
    {
        /// <summary>The drive's parameters by tag (PNO).</summary>
        public ConcurrentDictionary<long, DriveParameter> Parameters { get; } = new ConcurrentDictionary<long, DriveParameter>();

        /// <summary>Answers the parameter pages; false for any other path.</summary>
        private bool AnswerParameters(string path, HttpListenerRequest request, HttpListenerResponse response)
        {
            var tags = (request.QueryString["pno"] ?? string.Empty).Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).Where(Parameters.ContainsKey);
            var json = new JavaScriptSerializer();
            switch (path)
            {
                case "/param.js":
                    Reply(response, 200, Encoding.UTF8.GetBytes(json.Serialize(new
                    {
                        Parameters = tags.Select(tag => new
                        {
                            PNO = tag,
                            Parameters[tag].Name,
                            Parameters[tag].Type,
                            Parameters[tag].Units,
                            Enums = Parameters[tag].Enums?.Select(e => new Dictionary<string, string> { { e.Key, e.Value } }).ToArray(),
                        }),
                    })));
                    return true;
                case "/value.js":
                    bool english = request.QueryString["lang"] == "eng";
                    Reply(response, 200, Encoding.UTF8.GetBytes(json.Serialize(new
                    {
                        Parameters = tags.Select(tag => new
                        {
                            PNO = tag,
                            Value = english && Parameters[tag].Enums != null && Parameters[tag].Enums.ContainsKey(Parameters[tag].Value) ? Parameters[tag].Enums[Parameters[tag].Value] : Parameters[tag].Value,
                            Parameters[tag].Units,
                        }),
                    })));
                    return true;
                case "/set.js":
                    foreach (long tag in tags)
                    {
                        Parameters[tag].Value = request.QueryString["value"];
                    }
                    Reply(response, 200, new byte[0]);
                    return true;
                case "/menus.xml":
                    var menu = new XElement("menu", new XAttribute("name", "Parameters"),
                        Parameters.OrderBy(p => p.Key).Select(p => new XElement("parameter", new XAttribute("name", p.Value.Name), new XAttribute("pno", p.Key), new XAttribute("type", p.Value.Type))));
                    Reply(response, 200, Encoding.UTF8.GetBytes(new XElement("menus", menu).ToString()));
                    return true;
                default:
                    return false;
            }
        }
    }
}
