// Stand-in for the AC30 drive on the network: its web server, listening on 127.0.0.1 (address and
// ports given on the command line or to the constructor; the drive's web port is 8080, and it
// also answers on port 80). It keeps the files it is sent, by disk ("a:" SD card, "c:" internal
// flash), and answers from them: the multipart POST upload (to 8080 with a "disk:/" prefix on
// the file name, or to 80 without one, for disk c:), the GET download (":8080/c:/name" or
// ":80/name"), the file listing, delete and rename (dir.js, delete.js, rename.js), and the
// buffers of its handler map from their byte providers: the archive ("/archive.js") and the
// high-speed scope trace ("/restricted/trace.bin" and "/_buf/trace.bin", and its halves
// "/_buf/trace1.bin" and "/_buf/trace2.bin", Trace.cs).
// Run: Seldelio.Stubs.Drive.exe [address] [port ...]   (defaults: 127.0.0.1 8080 80); it starts
// the drive's Ethernet side (EthernetDrive.cs) on the same address as well.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace Seldelio.Stubs.Drive
{
    /// <summary>The drive's web server over the files it keeps.</summary>
    public partial class Drive : IDisposable
    {
        private const string DEFAULT_DISK = "c";
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly HttpListener listener = new HttpListener();

        /// <summary>Listens on the address and ports given (by default 127.0.0.1 on 8080 and 80).</summary>
        public Drive(string address = "127.0.0.1", params int[] ports)
        {
            foreach (int port in ports.Length > 0 ? ports : new[] { 8080, 80 })
            {
                listener.Prefixes.Add(string.Format("http://{0}:{1}/", address, port));
            }
            Buffers["/archive.js"] = () => Files.TryGetValue("c:/Archive.prj", out var archive) ? archive : Files["a:/Archive.prj"];
            Buffers["/restricted/trace.bin"] = () => TraceBin(0);
            Buffers["/_buf/trace.bin"] = () => TraceBin(0);
            Buffers["/_buf/trace1.bin"] = () => TraceBin(1);
            Buffers["/_buf/trace2.bin"] = () => TraceBin(2);
        }

        /// <summary>The files the drive keeps, by "disk:/path".</summary>
        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The time of each file (Unix seconds), by "disk:/path".</summary>
        public ConcurrentDictionary<string, long> Times { get; } = new ConcurrentDictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The drive's buffers and scripts by URL path, each answered from its byte provider.</summary>
        public ConcurrentDictionary<string, Func<byte[]>> Buffers { get; } = new ConcurrentDictionary<string, Func<byte[]>>(StringComparer.OrdinalIgnoreCase);

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Reply(context.Response, 404, Latin1.GetBytes("<html><body><b>" + ex.Message + "</b></body></html>"));
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.RawUrl.Split('?')[0];
            if (request.HttpMethod == "POST")
            {
                Store(request);
                Reply(response, 200, new byte[0]);
            }
            else if (AnswerParameters(path, request, response))
            {
            }
            else if (Buffers.TryGetValue(path, out var provider))
            {
                Reply(response, 200, provider());
            }
            else if (path == "/dir.js")
            {
                Reply(response, 200, Encoding.UTF8.GetBytes(List(request.QueryString["path"])));
            }
            else if (path == "/delete.js")
            {
                Files.TryRemove(Key(request.QueryString["path"]), out _);
                Reply(response, 200, new byte[0]);
            }
            else if (path == "/rename.js")
            {
                string key = Key(request.QueryString["path"]);
                if (Files.TryRemove(key, out var bytes))
                {
                    string newKey = key.Substring(0, 3) + request.QueryString["to"].TrimStart('/');
                    Files[newKey] = bytes;
                    Times[newKey] = Times.TryGetValue(key, out var time) ? time : 0;
                }
                Reply(response, 200, new byte[0]);
            }
            else
            {
                string name = HttpUtility.UrlDecode(path.TrimStart('/'));
                string key = request.Url.Port == 80 ? Key(name) : Key(name.Substring(0, 3) + name.Substring(3).TrimStart('/'));
                if (!Files.TryGetValue(key, out var bytes))
                {
                    throw new InvalidOperationException("File not found: " + key);
                }
                Reply(response, 200, bytes);
            }
        }

        /// <summary>Keeps the file of a multipart upload: one part, its header up to a blank line, then the bytes up to the closing boundary.</summary>
        private void Store(HttpListenerRequest request)
        {
            string boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
            byte[] body;
            using (var memory = new System.IO.MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            string text = Latin1.GetString(body);
            int headerStart = text.IndexOf(boundary) + boundary.Length;
            int contentStart = text.IndexOf("\r\n\r\n", headerStart) + 4;
            int contentEnd = text.IndexOf("\r\n" + boundary + "--", contentStart);
            string header = text.Substring(headerStart, contentStart - headerStart);
            string fileName = HttpUtility.UrlDecode(header.Split(new[] { "filename=\"" }, StringSplitOptions.None)[1].Split('"')[0]);
            string key = Key(fileName);
            Files[key] = body.Skip(contentStart).Take(contentEnd - contentStart).ToArray();
            long time;
            Times[key] = long.TryParse(request.Headers["Unix-Date"], out time) ? time : 0;
        }

        /// <summary>The entries directly in a folder: "name|length|time" lines, "&lt;DIR&gt;" for a folder.</summary>
        private string List(string folder)
        {
            string prefix = Key(folder).TrimEnd('/') + "/";
            var lines = new SortedSet<string>();
            foreach (var file in Files)
            {
                if (!file.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    continue;
                string rest = file.Key.Substring(prefix.Length);
                int slash = rest.IndexOf('/');
                lines.Add(slash < 0 ? rest + "|" + file.Value.Length + "|" + Times[file.Key] : rest.Substring(0, slash) + "|<DIR>|0");
            }
            return string.Join("\r\n", lines);
        }

        /// <summary>"disk:/path" of a name, with disk c: for a name without one.</summary>
        private static string Key(string name)
        {
            if (name.Length < 2 || name[1] != ':')
            {
                name = DEFAULT_DISK + ":/" + name.TrimStart('/');
            }
            return name.Substring(0, 2).ToLowerInvariant() + "/" + name.Substring(2).TrimStart('/');
        }

        private static void Reply(HttpListenerResponse response, int status, byte[] bytes)
        {
            response.StatusCode = status;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public static void Main(string[] args)
        {
            int[] ports = args.Skip(1).Select(int.Parse).ToArray();
            using (var drive = new Drive(args.Length > 0 ? args[0] : "127.0.0.1", ports))
            using (var ethernet = new EthernetDrive(args.Length > 0 ? args[0] : "127.0.0.1"))
            {
                drive.Start();
                ethernet.Start();
                Console.WriteLine("Drive listening; press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
