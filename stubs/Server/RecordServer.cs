// Stands in for the servers that the app reaches and that can't be had here: the content host
// (document types, immunisation configuration, version list, static messages, the news feed), the
// demo data host, the record system's FHIR API and OAuth, and the myGov sign-in. Every answer comes
// from the files under Data/ next to this assembly; the FHIR API filters those same files.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace MobileHR.Server
{
    public class RecordServer
    {
        const string FHIR_PREFIX = "/fhir/v2.0.0/";

        readonly string dataFolder;
        readonly TokenStore tokens;
        readonly FhirApi fhir;
        HttpListener listener;

        /// <summary>
        /// dataFolder defaults to Data/ next to this assembly. Issued tokens are kept in tokenFile
        /// when one is given, so that they outlive a restart; otherwise only in memory.
        /// </summary>
        public RecordServer(string dataFolder = null, string tokenFile = null)
        {
            this.dataFolder = dataFolder ?? Path.Combine(Path.GetDirectoryName(typeof(RecordServer).Assembly.Location), "Data");
            tokens = new TokenStore(tokenFile);
            fhir = new FhirApi(Path.Combine(this.dataFolder, "DemoData"));
        }

        public string DataFolder => dataFolder;

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() => Listen(listener));
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        async Task Listen(HttpListener from)
        {
            while (from.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await from.GetContextAsync();
                }
                catch (Exception)
                {
                    // Stop closed the listener.
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            Reply reply;
            try
            {
                reply = Route(request);
            }
            catch (Exception e)
            {
                reply = Reply.Text(500, e.Message);
            }
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.RawUrl} -> {reply.Status}");
            try
            {
                reply.Write(context.Response);
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        Reply Route(HttpListenerRequest request)
        {
            var raw = request.RawUrl ?? "/";
            var mark = raw.IndexOf('?');
            var path = mark < 0 ? raw : raw.Substring(0, mark);
            var query = new Query(mark < 0 ? "" : raw.Substring(mark + 1));
            var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();

            if (path == "/api/oauth/v1/token" && request.HttpMethod == "POST")
            {
                using (var body = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    return tokens.Exchange(new Query(body.ReadToEnd()));
                }
            }
            if (path == "/api/oauth/v1/authorize/login")
            {
                return tokens.Authorize(query);
            }
            if (path.StartsWith(FHIR_PREFIX))
            {
                if (!tokens.IsAccessToken(request.Headers["Authorization"]))
                {
                    return Reply.Json(401, FhirApi.Outcome("error", "login", "The access token provided is invalid or expired"), Reply.FHIR_JSON);
                }
                return fhir.Answer(segments.Skip(2).ToArray(), query);
            }
            if (segments.Length > 1 && segments[0] == "DemoData")
            {
                return Demo(segments.Skip(1).ToArray(), query);
            }
            if (segments.Length == 1 && segments[0] == "feed")
            {
                return FileReply(new[] { "content", "feed.xml" }, "application/rss+xml; charset=utf-8");
            }
            if (segments.Length == 3 && segments[0] == "health.example" && segments[1] == "td" && segments[2].EndsWith(".zip"))
            {
                var package = fhir.FindPackage(segments[2].Substring(0, segments[2].Length - 4));
                return package == null ? Reply.Text(404, "Not Found") : new Reply { Status = 200, ContentType = "application/zip", Body = package };
            }
            if (segments.Length == 1)
            {
                return FileReply(new[] { "content", segments[0] }, Reply.JSON);
            }
            return Reply.Text(404, "Not Found");
        }

        /// <summary>
        /// The demo host is a static host of the same files, except that each document's package is
        /// zipped from its folder, and "Patient" (which the app asks of the demo base too) lists the
        /// records' patients.
        /// </summary>
        Reply Demo(string[] segments, Query query)
        {
            if (segments.Length == 1 && segments[0] == "Patient")
            {
                return fhir.Answer(segments, query, Reply.JSON);
            }
            if (segments.Length == 3 && segments[1] == "Documents" && segments[2].EndsWith(".json"))
            {
                return fhir.Binary(segments[0], segments[2].Substring(0, segments[2].Length - 5), Reply.JSON);
            }
            return FileReply(new[] { "DemoData" }.Concat(segments).ToArray(), Reply.JSON);
        }

        Reply FileReply(string[] segments, string contentType)
        {
            var file = Inside(dataFolder, segments);
            if (file == null || !File.Exists(file))
            {
                return Reply.Text(404, "Not Found");
            }
            return new Reply { Status = 200, ContentType = contentType, Body = File.ReadAllBytes(file) };
        }

        /// <summary>The path of segments under folder, or null when it would leave the folder.</summary>
        internal static string Inside(string folder, params string[] segments)
        {
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(new[] { root }.Concat(segments).ToArray()));
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }
    }

    class Reply
    {
        public const string JSON = "application/json; charset=utf-8";
        public const string FHIR_JSON = "application/json+fhir; charset=utf-8";
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public int Status { get; set; }
        public string ContentType { get; set; }
        public byte[] Body { get; set; }
        public string Location { get; set; }

        public static Reply Json(int status, JsonNode body, string contentType = JSON) =>
            new Reply { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(body.ToJsonString(options)) };

        public static Reply Text(int status, string text) =>
            new Reply { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };

        public void Write(HttpListenerResponse response)
        {
            response.StatusCode = Status;
            if (Location != null)
            {
                response.RedirectLocation = Location;
            }
            response.ContentType = ContentType;
            response.ContentLength64 = Body?.Length ?? 0;
            if (Body != null)
            {
                response.OutputStream.Write(Body, 0, Body.Length);
            }
            response.Close();
        }
    }

    /// <summary>A query string or form body: repeated keys keep every value, in order.</summary>
    class Query
    {
        readonly (string Key, string Value)[] pairs;

        public Query(string text)
        {
            pairs = text.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p =>
            {
                var i = p.IndexOf('=');
                return (Decode(i < 0 ? p : p.Substring(0, i)), i < 0 ? "" : Decode(p.Substring(i + 1)));
            }).ToArray();
        }

        static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        public string Get(string key) => pairs.Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault();

        public string[] All(string key) => pairs.Where(p => p.Key == key).Select(p => p.Value).ToArray();

        public string[] Keys => pairs.Select(p => p.Key).Distinct().ToArray();
    }
}
