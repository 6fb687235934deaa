// Starts the local server that stands in for the content host, the record system's FHIR API and
// OAuth, and the myGov sign-in: Server PORT [--tokens FILE]. It binds 127.0.0.1 only and logs one
// line per request. Issued tokens are kept in FILE (by default in the user's data folder), so that
// a signed-in app stays signed in when the server is started again.
using System;
using System.IO;
using System.Threading;

namespace MobileHR.Server
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: Server PORT [--tokens FILE]");
                return 2;
            }
            var tokenFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MobileHR", "server-tokens.json");
            var option = Array.IndexOf(args, "--tokens");
            if (option > 0 && option + 1 < args.Length)
            {
                tokenFile = args[option + 1];
            }

            var server = new RecordServer(null, tokenFile);
            server.Start(port);
            Console.WriteLine($"Listening on http://127.0.0.1:{port}/ (data {server.DataFolder}, tokens {tokenFile})");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
