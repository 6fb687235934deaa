using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using MobileHR.Server;

namespace MobileHR.Tests
{
    /// <summary>
    /// The README's start command for one test: the server stand-in (started in this process) and
    /// the phone stand-in (a tablet, when asked) running MainActivity on a fresh data folder. Run
    /// sends typed touches and returns the screen the phone printed last.
    /// </summary>
    class PhoneTest : IDisposable
    {
        public readonly string Data = Directory.CreateTempSubdirectory("phone").FullName;
        public readonly RecordServer Server;
        public string Output = "";
        readonly int port;
        readonly bool tablet;

        public PhoneTest(string serverData = null, bool tablet = false)
        {
            this.tablet = tablet;
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            Server = new RecordServer(serverData);
            Server.Start(port);
        }

        /// <summary>Starts the phone, types the commands, quits; returns the last screen.</summary>
        public string Run(params string[] commands)
        {
            var phone = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            phone.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Device.dll"));
            phone.ArgumentList.Add("--data");
            phone.ArgumentList.Add(Data);
            if (tablet)
                phone.ArgumentList.Add("--tablet");
            phone.Environment["MOBILEHR_SERVER"] = $"http://127.0.0.1:{port}";
            using (var process = Process.Start(phone))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(string.Join("\n", commands.Append("quit")) + "\n");
                process.StandardInput.Close();
                Output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Output += error.Result;
            }
            var last = Output.LastIndexOf("\n== ", StringComparison.Ordinal);
            // A tablet's screen has two panes, each under its own header: the first after the last command.
            if (last >= 0)
                last = Output.IndexOf("\n== ", Output.LastIndexOf("\n> ", last, StringComparison.Ordinal) + 1, StringComparison.Ordinal);
            return last < 0 ? Output : Output.Substring(last + 1);
        }

        /// <summary>The keys that enter a PIN on the keypad.</summary>
        public static string[] Keys(string pin) => pin.Select(digit => "key " + digit).ToArray();

        /// <summary>
        /// First-run onboarding in the production environment, up to the records list: a PIN (no
        /// fingerprint), the permission steps and the myGov sign-in.
        /// </summary>
        public static string[] Onboarding(string pin = "135792") =>
            new[] { "tap Get Started", "tap Make a PIN" }.Concat(Keys(pin)).Append("key Enter").Concat(Keys(pin))
                .Concat(new[] { "tap Not now", "tap Sign in", "tap Continue", "tap Continue", "tap Continue", "tap Yes, I Accept", "tap I Agree", "answer OK", "tap Done", "tap OK" })
                .ToArray();

        /// <summary>
        /// First-run onboarding in the demo environment, up to the records list: PIN 84848484
        /// answered "Yes", then the demo sign-in with its test user.
        /// </summary>
        public static string[] DemoOnboarding()
        {
            var password = (string)typeof(MobileHR.Views.MyGovSignInDemoScreen).GetField("TestPassword", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            return new[] { "tap Get Started", "tap Make a PIN" }.Concat(Keys("84848484")).Append("key Enter").Concat(Keys("84848484"))
                .Concat(new[] { "answer Yes", "wait 2", "tap Not now", "tap Sign in", "tap Continue", "tap Continue", "tap Continue", "tap Yes, I Accept", "tap I Agree", "answer OK",
                    "type usernameEntry AB123456", "type passwordEntry " + password, "tap Sign in", "tap Done", "tap OK" })
                .ToArray();
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(Data, true);
        }
    }
}
