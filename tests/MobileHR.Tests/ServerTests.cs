/*
 * Drives the app's record API end to end against a RecordServer started in this process on a free
 * loopback port. The sign-in redirect yields a code, the code is exchanged for an access token,
 * and the token finds the Self person in the record list. Two MBS item queries for that person,
 * one bounded by dates and one not, are then compared. The server address is put in the
 * environment before the API is created and configured, and it is cleared and the server stopped
 * whatever the outcome.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Server;
using Xunit;

namespace MobileHR.Tests
{
    /// <summary>
    /// The app's production calls, as MyHealthRecordApi makes them, against the local server (the
    /// stand-in for the record system) started in-process and reached through MOBILEHR_SERVER.
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public async Task MbsItemsAskedForInARangeComeBackFromThatRangeOnly()
        {
            // Port 0 lets the OS choose a free port, and the listener is stopped at once so that
            // RecordServer can bind that same port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            var server = new RecordServer();
            server.Start(port);
            Environment.SetEnvironmentVariable("MOBILEHR_SERVER", $"http://127.0.0.1:{port}");
            try
            {
                var api = new MyHealthRecordApi();
                api.UseProductionEnvironment();
                api.ConfigureClient();
                // The myGov sign-in sends the browser back to the app's callback with a code.
                var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                // With redirects off, the Location header is kept rather than followed, and it
                // holds the app's callback URL carrying the code.
                var callback = (await browser.GetAsync(api.MyGovLogin())).Headers.Location.OriginalString;
                Assert.StartsWith(MyHealthRecordApi.CALLBACK_URL, callback);
                var token = (await api.GetIndividualAccessToken(callback.Split("code=")[1])).Data.AccessToken;
                var self = (await api.GetRecordList(token)).Data.EntriesOfType<RelatedPerson>()
                    .Single(p => p.Relationship.Extension.RelationshipType() == "Self");
                var from = new DateTime(2024, 1, 1);
                var to = new DateTime(2025, 12, 31);

                var inRange = (await api.GetMbsItems(token, self.Id, from, to)).Data.EntriesOfType<ExplanationOfBenefit>().ToList();
                var all = (await api.GetMbsItems(token, self.Id)).Data.EntriesOfType<ExplanationOfBenefit>().ToList();

                Assert.NotEmpty(inRange);
                // Every item of every returned benefit needs a service date inside the inclusive
                // range, and .Value throws for an item without one.
                Assert.All(inRange.SelectMany(e => e.Item), item => Assert.InRange(item.ServiceDate().Value, from, to));
                // Lifted comparisons with a null date are false, so undated items never count a
                // benefit as in range.
                Assert.Equal(all.Count(e => e.Item.Any(i => i.ServiceDate() >= from && i.ServiceDate() <= to)), inRange.Count);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MOBILEHR_SERVER", null);
                server.Stop();
            }
        }
    }
}
