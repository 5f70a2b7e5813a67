// Stand-in for the PBX: starts it by itself.
//   dotnet run --project stubs/PbxStandIn [-- --host 127.0.0.1 --port 5222 --web-port 8080 --users users.json]
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace PbxStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Option(string name, string fallback) =>
                args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? fallback;

            var users = Option("--users", Path.Combine(AppContext.BaseDirectory, "users.json"));
            using var server = PbxServer.Start(Option("--host", "127.0.0.1"), int.Parse(Option("--port", "5222")), PbxData.Load(users),
                int.Parse(Option("--web-port", "8080")));
            Console.WriteLine($"PBX stand-in listening on {Option("--host", "127.0.0.1")}:{server.Port} (REST API on port {server.State.WebPort}) with the users of {users}; Ctrl+C stops it.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
        }
    }
}
