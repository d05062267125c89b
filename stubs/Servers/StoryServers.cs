// Stand-in for the two servers the game calls, on one loopback HTTP port: the catalog service (CatalogApi.cs:
// pack metadata, pack bundles, thumbnails) and the app service (ServerMessageController.cs: capabilities and
// phone-home messages; TTSCache.GetTTSStatus). Every answer is made from its data folder and the query:
//   catalog/<packId>.json   a pack's metadata (a relative thumbnailURL is answered as an address on this server)
//   thumbnails/<file>       the packs' thumbnails
//   bundles/<packId>/       the pack's assets, answered as its bundle: a zip with one entry per file
//   capabilities.json       {"TTS": {"status": "enabled", "message": "..."}, "LNK": {...}}
//   messages.json           [{"id": 1, "message_type": "...", "is_sticky": false, "message": "..."}]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class StoryServers : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string data;
        public int Port { get; private set; }
        /// <summary>Raised for each request answered: "GET path → status".</summary>
        public event Action<string> Served;

        /// <param name="dataFolder">null: the data shipped with the stand-in.</param>
        /// <param name="port">0: a free loopback port.</param>
        public StoryServers(string dataFolder = null, int port = 0)
        {
            data = dataFolder ?? Path.Combine(Path.GetDirectoryName(typeof(StoryServers).Assembly.Location), "servers-data");
            Port = port != 0 ? port : FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                int status = 200;
                byte[] body;
                try { body = Answer(c.Request.Url); }
                catch (Exception ex) { status = 500; body = Encoding.UTF8.GetBytes(ex.Message); }
                if (body == null) { status = 404; body = Encoding.UTF8.GetBytes("not found"); }
                c.Response.StatusCode = status;
                c.Response.ContentLength64 = body.Length;
                try { c.Response.OutputStream.Write(body, 0, body.Length); c.Response.Close(); }
                catch (Exception) { }
                if (Served != null) Served("GET " + c.Request.Url.PathAndQuery + " -> " + status);
            }
        }

        /// <summary>The body for one GET, or null when nothing is there.</summary>
        byte[] Answer(Uri url)
        {
            string path = url.AbsolutePath;
            Dictionary<string, string> q = Query(url.Query);
            string[] seg = path.Trim('/').Split('/');
            if (path == "/api/1/metadata/") return Json(Manifest(url, q));
            if (seg.Length == 6 && path.StartsWith("/api/1/catalog/") && seg[4] == "asset") return Bundle(seg[3]);
            if (seg.Length == 2 && seg[0] == "thumbnails") return ReadFile(Path.Combine("thumbnails", seg[1]));
            if (path == "/api/caps/") return Json(Capabilities());
            if (path == "/api/phonehome/") return Json(Messages(q.ContainsKey("seen") ? q["seen"] : ""));
            if (path == "/api/ttsstatus/") return Json(TTSStatus());
            return null;
        }

        static Dictionary<string, string> Query(string query)
        {
            var q = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                q[Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1));
            }
            return q;
        }
        static string[] List(string csv) { return csv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries); }

        static byte[] Json(JsonNode node) { return node == null ? null : Encoding.UTF8.GetBytes(node.ToJsonString()); }
        byte[] ReadFile(string relative)
        {
            string f = Path.Combine(data, relative);
            return relative.Contains("..") || !File.Exists(f) ? null : File.ReadAllBytes(f);
        }
        JsonNode ReadJson(string relative)
        {
            byte[] b = ReadFile(relative);
            return b == null ? null : JsonNode.Parse(b);
        }

        /// <summary>The packs asked for: by ids (ids=a,b), else those with any of the tags (tags=a,b); every pack
        /// in one page.</summary>
        JsonObject Manifest(Uri url, Dictionary<string, string> q)
        {
            string folder = Path.Combine(data, "catalog");
            var packs = new JsonArray();
            IEnumerable<string> files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
            foreach (string file in files)
            {
                JsonObject pack = JsonNode.Parse(File.ReadAllText(file)).AsObject();
                string id = (string)pack["id"];
                var tags = pack["tags"] is JsonArray t ? t.Select(x => (string)x).ToList() : new List<string>();
                bool wanted = q.ContainsKey("ids") ? List(q["ids"]).Contains(id)
                    : q.ContainsKey("tags") && List(q["tags"]).Any(tags.Contains);
                if (!wanted) continue;
                string thumb = (string)pack["thumbnailURL"];
                if (!string.IsNullOrEmpty(thumb) && !thumb.Contains("://"))
                    pack["thumbnailURL"] = new Uri(url, "/" + thumb.TrimStart('/')).ToString();
                packs.Add(pack);
            }
            return new JsonObject
            {
                ["meta"] = new JsonObject { ["limit"] = packs.Count, ["next"] = null, ["offset"] = 0, ["previous"] = null, ["total_count"] = packs.Count },
                ["objects"] = packs
            };
        }

        /// <summary>The pack's bundle: its asset files zipped, one entry per file.</summary>
        byte[] Bundle(string packId)
        {
            string folder = Path.Combine(data, "bundles", packId);
            if (packId.Contains("..") || !Directory.Exists(folder)) return null;
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                foreach (string f in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
                    using (Stream s = zip.CreateEntry(Path.GetFileName(f)).Open())
                    using (FileStream from = File.OpenRead(f))
                        from.CopyTo(s);
            return ms.ToArray();
        }

        /// <summary>Each capability as the app reads it: its status object sent as a JSON string in "message".</summary>
        JsonArray Capabilities()
        {
            var caps = new JsonArray();
            JsonObject all = ReadJson("capabilities.json") as JsonObject ?? new JsonObject();
            int id = 1;
            foreach (var pair in all)
                caps.Add(new JsonObject { ["id"] = id++, ["message_type"] = pair.Key, ["message"] = pair.Value.ToJsonString() });
            return caps;
        }

        /// <summary>The messages not yet seen (seen=1,2: the ids the app sends back).</summary>
        JsonArray Messages(string seen)
        {
            string[] seenIds = List(seen);
            var left = new JsonArray();
            if (ReadJson("messages.json") is JsonArray all)
                foreach (JsonNode m in all)
                    if (!seenIds.Contains(m["id"].ToJsonString())) left.Add(m.DeepClone());
            return left;
        }

        /// <summary>The speech feature's status: the TTS capability's.</summary>
        JsonNode TTSStatus()
        {
            JsonObject all = ReadJson("capabilities.json") as JsonObject;
            return all != null && all["TTS"] != null ? all["TTS"].DeepClone() : null;
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }

        /// <summary>`dotnet run --project stubs/Servers -- [--port N] [--data DIR]`: serves until stopped.</summary>
        static int Main(string[] args)
        {
            int port = 8080;
            string dataFolder = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") dataFolder = Path.GetFullPath(args[++i]);
                else { Console.Error.WriteLine("unknown option " + args[i] + " (--port N --data DIR)"); return 2; }
            }
            using (var servers = new StoryServers(dataFolder, port))
            {
                servers.Served += line => Console.WriteLine(line);
                Console.WriteLine("catalog and app services on http://127.0.0.1:" + servers.Port + "/ from " + servers.data);
                new System.Threading.ManualResetEvent(false).WaitOne();
            }
            return 0;
        }
    }
}
