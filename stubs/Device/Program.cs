// Plain stand-in for the phone and its screen: a console program that installs the app (MobileHRDroid's
// assembly) and launches its main activity as Android does, then prints the screen as text after
// each command and takes typed touches from standard input (a file of commands can be piped in).
// --data DIR is the app-data folder (settings, secure storage, cache); a fresh folder is a
// freshly installed app. --tablet makes it a tablet: its idiom and screen size, and a master-detail
// page's two panes on the screen.
using System;
using System.IO;
using System.Linq;
using AndroidHost;

namespace PhoneConsole
{
    public static class Program
    {
        private const string Help =
            "tap TEXT            tap the button, image, toolbar item, row or switch with this text, image file or x:Name\n" +
            "type NAME TEXT      type into the entry named NAME (x:Name or placeholder; quote a NAME with spaces)\n" +
            "answer TEXT         press the button TEXT of the open alert, action sheet or fingerprint prompt\n" +
            "key K               press a hardware key: 0-9, Del, Enter\n" +
            "finger ok|fail|cancel  what the fingerprint sensor reports\n" +
            "back                the back button\n" +
            "sleep / resume      the app goes to the background / comes back\n" +
            "network off|on      the phone's connection\n" +
            "theme light|dark    the phone's system theme\n" +
            "pull                pull the page down to refresh\n" +
            "wait S              let S seconds pass\n" +
            "screen              print the screen again\n" +
            "quit                end";

        public static int Main(string[] args)
        {
            var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MobileHR.Phone");
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else if (args[i] == "--tablet")
                    Phone.Tablet = true;
                else
                {
                    Console.Error.WriteLine("usage: Device [--data DIR] [--tablet]   (then type commands; 'help' lists them)");
                    return 2;
                }
            }
            data = Path.GetFullPath(data);
            Directory.CreateDirectory(data);
            // The app's data folder is the phone's user data folder (LocalApplicationData and isolated storage).
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);

            // The phone's clock: the app reads the system clock, so the phone runs it under Debian's
            // libfaketime, whose offset (kept in the data folder) `wait` moves on. Without the
            // library the clock is the machine's. Its MT build, because the plain one re-reads the offset
            // into shared buffers on every clock read without a lock: a thread reading while `wait` moves
            // it can get a torn offset, and a timer timed by one stalls the app's delays for the move's length.
            var faketime = Directory.GetDirectories("/usr/lib").Select(d => Path.Combine(d, "faketime", "libfaketimeMT.so.1")).FirstOrDefault(File.Exists);
            if (faketime != null && Environment.GetEnvironmentVariable("FAKETIME_TIMESTAMP_FILE") == null)
            {
                var clock = Path.Combine(data, "clock");
                if (!File.Exists(clock))
                    File.WriteAllText(clock, "+0s");
                var phone = new System.Diagnostics.ProcessStartInfo(Environment.ProcessPath);
                foreach (var arg in Environment.GetCommandLineArgs().Skip(Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? 0 : 1))
                    phone.ArgumentList.Add(arg);
                phone.Environment["LD_PRELOAD"] = faketime;
                phone.Environment["FAKETIME_TIMESTAMP_FILE"] = clock;
                phone.Environment["FAKETIME_NO_CACHE"] = "1";
                phone.Environment["FAKETIME_DONT_FAKE_MONOTONIC"] = "0";
                using (var process = System.Diagnostics.Process.Start(phone))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            Console.WriteLine("phone: app data in " + data);

            Run(() => Phone.Launch(typeof(MobileHR.Droid.MainActivity).Assembly));
            PrintScreen();

            var echo = Console.IsInputRedirected;
            while (true)
            {
                if (!echo)
                    Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null)
                    break;
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (echo)
                    Console.WriteLine("> " + line);
                if (!Execute(line))
                    break;
            }
            return 0;
        }

        private static bool Execute(string line)
        {
            var command = FirstWord(line, out var rest).ToLowerInvariant();
            switch (command)
            {
                case "quit":
                case "exit":
                    return false;
                case "help":
                    Console.WriteLine(Help);
                    return true;
                case "screen":
                    break;
                case "tap":
                    Run(() => Phone.Tap(Unquote(rest)));
                    break;
                case "type":
                    var name = FirstToken(rest, out var text);
                    Run(() => Phone.Type(name, Unquote(text)));
                    break;
                case "answer":
                    // A prompt's answer is its button, then the text in its field.
                    string value = null;
                    var button = Dialogs.Pending.LastOrDefault()?.Kind == DialogKind.Prompt ? FirstToken(rest, out value) : Unquote(rest);
                    Run(() => Phone.Answer(button, value == null ? null : Unquote(value)));
                    break;
                case "key":
                    Run(() =>
                    {
                        if (!Phone.Key(rest))
                            Console.WriteLine("! nothing on the screen took the key");
                    });
                    break;
                case "finger":
                    switch (rest.ToLowerInvariant())
                    {
                        case "ok": Run(() => Phone.Finger(FingerReading.Ok)); break;
                        case "fail": Run(() => Phone.Finger(FingerReading.Fail)); break;
                        case "cancel": Run(() => Phone.Finger(FingerReading.Cancel)); break;
                        default: Console.WriteLine("! finger ok|fail|cancel"); return true;
                    }
                    break;
                case "back":
                    Run(Phone.Back);
                    break;
                case "sleep":
                    Run(Phone.Sleep);
                    break;
                case "resume":
                    Run(Phone.Resume);
                    break;
                case "network":
                    if (rest != "on" && rest != "off")
                    {
                        Console.WriteLine("! network on|off");
                        return true;
                    }
                    Phone.NetworkOn = rest == "on";
                    Xamarin.Essentials.Connectivity.NetworkAccess = Phone.NetworkOn ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None;
                    Run(Phone.Settle);
                    break;
                case "theme":
                    if (rest != "light" && rest != "dark")
                    {
                        Console.WriteLine("! theme light|dark");
                        return true;
                    }
                    Xamarin.Essentials.AppInfo.RequestedTheme = rest == "dark" ? Xamarin.Essentials.AppTheme.Dark : Xamarin.Essentials.AppTheme.Light;
                    Run(Phone.Settle);
                    break;
                case "pull":
                    Run(Phone.PullToRefresh);
                    break;
                case "wait":
                    if (!double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
                    {
                        Console.WriteLine("! wait SECONDS");
                        return true;
                    }
                    Run(() => Phone.Wait(TimeSpan.FromSeconds(seconds)));
                    break;
                default:
                    Console.WriteLine("! unknown command '" + command + "' (help lists them)");
                    return true;
            }
            PrintScreen();
            return true;
        }

        /// <summary>Runs a touch; what the phone cannot do, or an app crash, is printed.</summary>
        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (PhoneException ex)
            {
                Console.WriteLine("! " + ex.Message);
            }
            catch (AppCrashException ex)
            {
                Console.WriteLine("!! " + ex.Message);
                foreach (var frame in (ex.InnerException?.StackTrace ?? string.Empty).Split('\n').Take(8))
                    Console.WriteLine("!!   " + frame.Trim());
            }
        }

        private static void PrintScreen()
        {
            string screen = null;
            Run(() => screen = Screen.Dump());
            if (screen != null)
                Console.WriteLine(screen);
        }

        private static string FirstWord(string line, out string rest)
        {
            var space = line.IndexOf(' ');
            rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            return space < 0 ? line : line.Substring(0, space);
        }

        /// <summary>The first token: a quoted "several words", or one word.</summary>
        private static string FirstToken(string text, out string rest)
        {
            if (text.StartsWith("\""))
            {
                var end = text.IndexOf('"', 1);
                if (end > 0)
                {
                    rest = text.Substring(end + 1).Trim();
                    return text.Substring(1, end - 1);
                }
            }
            return FirstWord(text, out rest);
        }

        private static string Unquote(string text)
        {
            return text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;
        }
    }
}
