// Stand-in for the PBX: its REST API at http://host:webPort/rest/, the paths the product's swagger client (IO.Swagger)
// calls, over HttpListener with camelCase JSON. GET/POST/DELETE /login need no token; every other path needs the header
// authToken of a login (401 without). A refusal answers its code with {"message": "..."}. The paths are in
// RestEndpoint.Paths.cs; what they keep is in PbxState.Rest.cs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PbxStandIn
{
    internal sealed partial class RestEndpoint : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly PbxState _state;
        private readonly List<Route> _routes = new();

        public RestEndpoint(PbxState state, string host, int port)
        {
            _state = state;
            MapPaths();
            _listener.Prefixes.Add($"http://{host}:{port}/rest/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "PBX stand-in REST" }.Start();
        }

        /// <summary>A port that is free on the host now (for a web port of 0).</summary>
        public static int FreePort(string host)
        {
            var probe = new TcpListener(IPAddress.Parse(host), 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();

        private void Map(string method, string path, Func<Request, object> answer) => _routes.Add(new Route(method, path.Split('/'), answer));

        private void Listen()
        {
            try
            {
                while (true)
                {
                    var context = _listener.GetContext();
                    try
                    {
                        Answer(context);
                    }
                    catch (HttpListenerException)
                    {
                        // the client went away
                    }
                }
            }
            catch (HttpListenerException)
            {
                // stopped
            }
            catch (ObjectDisposedException)
            {
                // stopped
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var status = 200;
            object result;
            try
            {
                var path = context.Request.Url!.AbsolutePath["/rest/".Length..].TrimEnd('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                var route = _routes.FirstOrDefault(r => r.Method == context.Request.HttpMethod && r.Segments.Length == path.Length
                    && r.Segments.Zip(path).All(s => s.First.StartsWith('{') || s.First == s.Second))
                    ?? throw new UciError(404, $"No such path: {context.Request.HttpMethod} {context.Request.Url.AbsolutePath}");
                using var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var request = new Request
                {
                    Path = route.Segments.Zip(path).Where(s => s.First.StartsWith('{')).ToDictionary(s => s.First.Trim('{', '}'), s => s.Second),
                    Query = context.Request.QueryString,
                    Headers = context.Request.Headers,
                    Body = body.ToArray(),
                    State = _state
                };
                lock (_state)
                {
                    request.User = _state.UserByToken(request.Headers["authToken"]);
                    if (request.User == null && route.Segments[0] != "login")
                    {
                        throw new UciError(401, "Not logged in, or the session timed out");
                    }

                    result = route.Answer(request);
                }
            }
            catch (Exception ex)
            {
                status = (ex as UciError)?.Code ?? (ex is JsonException or FormatException ? 400 : 500);
                result = new { message = ex.Message };
            }

            var response = context.Response;
            response.StatusCode = result == null ? 204 : status;
            if (result != null)
            {
                var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                response.ContentType = "application/json";
                response.ContentLength64 = json.Length;
                response.OutputStream.Write(json);
            }

            response.Close();
        }

        /// <summary>Sorts by the key of the query's sort field (ascending unless sortdirection is DESC) and takes the query's page.</summary>
        private static IEnumerable<T> Page<T>(IEnumerable<T> items, Request request, Func<T, string, object> key, string defaultSort)
        {
            var sort = request["sort"] ?? defaultSort;
            var sorted = request["sortdirection"] == "DESC" ? items.OrderByDescending(i => key(i, sort)) : items.OrderBy(i => key(i, sort));
            return int.TryParse(request["pagesize"], out var size) ? sorted.Skip(request.Int("page", 0) * size).Take(size) : sorted;
        }

        private sealed record Route(string Method, string[] Segments, Func<Request, object> Answer);

        private sealed class Request
        {
            public Dictionary<string, string> Path { get; init; }
            public NameValueCollection Query { get; init; }
            public NameValueCollection Headers { get; init; }
            public byte[] Body { get; init; }
            public PbxState State { get; init; }
            public PbxUser User { get; set; }

            public JToken Json => JToken.Parse(Encoding.UTF8.GetString(Body));

            /// <summary>A path parameter or else a query parameter.</summary>
            public string this[string name] => Path.TryGetValue(name, out var value) ? value : Query[name];

            public int Int(string name, int? fallback = null) => this[name] == null && fallback != null ? fallback.Value : int.Parse(this[name] ?? string.Empty);

            /// <summary>The user that the parameter names by account id.</summary>
            public PbxUser Account(string name) => State.UserByAccountId(Int(name)) ?? throw PbxState.NotFound("user", this[name]);
        }
    }
}
