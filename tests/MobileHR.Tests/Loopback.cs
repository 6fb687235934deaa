/*
 * Serves fixed HTTP answers on a free loopback port and points the app at it by setting
 * MOBILEHR_SERVER while the object lives. Tests register answers by path with Answer. A loop that
 * the constructor starts in the background replies to each request from that table. Dispose clears
 * the variable and closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MobileHR.Tests
{
    /// <summary>
    /// A loopback HTTP listener that answers each path with a set status and body, reached by the
    /// app through MOBILEHR_SERVER for as long as it lives.
    /// </summary>
    sealed class Loopback : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Keyed by the request's absolute path only, so a query string never selects a different
        /// answer.
        /// </summary>
        readonly Dictionary<string, (int Status, string Body)> answers = new Dictionary<string, (int, string)>();

        public Loopback()
        {
            // Port 0 makes the system choose a free port. The socket is stopped at once so the
            // HttpListener can bind the same number.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Environment.SetEnvironmentVariable("MOBILEHR_SERVER", $"http://127.0.0.1:{port}");
            // Not awaited: the loop runs until Close makes GetContextAsync throw, which returns
            // from it.
            Task.Run(Serve);
        }

        /// <summary>
        /// A second call for the same path replaces the first answer.
        /// </summary>
        public void Answer(string path, int status, string body) => answers[path] = (status, body);

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                var found = answers.TryGetValue(context.Request.Url.AbsolutePath, out var answer);
                // A path with no registered answer gets 404 and an empty body.
                context.Response.StatusCode = found ? answer.Status : 404;
                context.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(found ? answer.Body : "");
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MOBILEHR_SERVER", null);
            listener.Close();
        }
    }
}
