// Part of the phone stand-in: the phone itself, as the phone console and the tests use it. It
// launches the app's activity as Android does (OnCreate, OnStart, OnResume, on the UI thread),
// and touches the screen: taps (through the activity's DispatchTouchEvent), typing, dialog
// answers, hardware keys (to the focused view), the fingerprint sensor, the back button, going to
// the background and back (OnPause/OnStop, OnRestart/OnStart/OnResume), and time passing. After
// each it lets the app settle. A finished activity is launched again by Resume, as tapping the
// app's icon does.
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;
using Xamarin.Forms;
using Activity = Android.App.Activity;

namespace AndroidHost
{
    public static class Phone
    {
        private enum State
        {
            Resumed,
            Stopped,
            Destroyed
        }

        private static State state = State.Destroyed;
        private static Type activityType;

        /// <summary>The activity on the screen.</summary>
        public static Activity Activity { get; private set; }

        public static bool IsRunning => Activity != null && state != State.Destroyed;

        /// <summary>The app is on the screen (not in the background).</summary>
        public static bool InForeground => IsRunning && state == State.Resumed;

        /// <summary>The device is a tablet (its idiom and screen size), set before Launch.</summary>
        public static bool Tablet { get; set; }

        /// <summary>The phone's connection, as web views see it.</summary>
        public static bool NetworkOn { get; set; } = true;

        /// <summary>The most real time that Wait spends letting the app's own delays run.</summary>
        public static TimeSpan RealWaitLimit { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>Starts the app in a new process: its activity is created, started and resumed, and the app settles.</summary>
        public static T Launch<T>() where T : Activity, new()
        {
            NewProcess();
            return (T)Start(typeof(T));
        }

        /// <summary>Starts the app's main launcher activity (the one its [Activity] marks MainLauncher) in a new process, as tapping its icon does.</summary>
        public static Activity Launch(Assembly app)
        {
            var type = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new PhoneException(app.GetName().Name + " has no main launcher activity.");
            NewProcess();
            return Start(type);
        }

        private static void NewProcess()
        {
            UiThread.Reset();
            Dialogs.Clear();
            FingerprintSensor.CancelAll();
        }

        private static Activity Start(Type type)
        {
            activityType = type;
            PhoneSystem.Install(type.Assembly);
            var activity = UiThread.Invoke(() =>
            {
                var created = (Activity)Activator.CreateInstance(type);
                Activity = created;
                created.PerformCreate(null);
                created.PerformStart();
                created.PerformResume();
                state = State.Resumed;
                return created;
            });
            UiThread.Settle();
            return activity;
        }

        public static void Settle() => UiThread.Settle();

        /// <summary>Taps what matches text: a button, image button, toolbar item, tappable element, list row or switch.</summary>
        public static void Tap(string text)
        {
            // As a person does, it gives what is still loading up to RealWaitLimit to appear or come on.
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                string problem = null;
                UiThread.Invoke(() =>
                {
                    var items = ScreenItems();
                    var item = Screen.Find(items, text, i => i.Tap != null);
                    if (item == null)
                    {
                        var seen = Screen.Find(items, text, i => true);
                        problem = seen == null ? "Nothing on the screen matches '" + text + "'." : "'" + seen.Describe + "' cannot be tapped.";
                    }
                    else if (!item.Enabled)
                        problem = "'" + item.Describe + "' is disabled.";
                    else
                        Touch(item.Tap);
                });
                if (problem == null)
                    break;
                if (waited.Elapsed > RealWaitLimit)
                    throw new PhoneException(problem);
                UiThread.Pump(TimeSpan.FromMilliseconds(200));
            }
            UiThread.Settle();
        }

        /// <summary>Types text into the entry or editor named name (x:Name or placeholder).</summary>
        public static void Type(string name, string text)
        {
            UiThread.Invoke(() =>
            {
                var item = Screen.Find(ScreenItems(), name, i => i.Input != null) ?? throw new PhoneException("No entry on the screen matches '" + name + "'.");
                if (!item.Enabled)
                    throw new PhoneException("'" + item.Describe + "' is disabled.");
                Touch(() => ((IElementController)item.Input).SetValueFromRenderer(InputView.TextProperty, text));
            });
            UiThread.Settle();
        }

        /// <summary>Presses the button of the top dialog (or the fingerprint prompt); text is what a prompt's field holds.</summary>
        public static void Answer(string button, string text = null)
        {
            UiThread.Invoke(() =>
            {
                RequireForeground();
                var dialog = Dialogs.Pending.LastOrDefault();
                if (dialog == null)
                {
                    var negative = FingerprintSensor.NegativeText;
                    if (negative != null && string.Equals(negative, button, StringComparison.OrdinalIgnoreCase))
                    {
                        FingerprintSensor.Report(FingerReading.Cancel);
                        return;
                    }
                    throw new PhoneException("No dialog is open.");
                }
                var chosen = dialog.Buttons.FirstOrDefault(b => b == button) ?? dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase))
                    ?? throw new PhoneException("The dialog has no button '" + button + "'.");
                UiThread.NoteUserAnswer();
                dialog.Answer(chosen, text);
            });
            UiThread.Settle();
        }

        /// <summary>Presses a hardware key (0-9, Del, Enter); false when no view took it.</summary>
        public static bool Key(string key)
        {
            Keycode code;
            if (key.Length == 1 && char.IsDigit(key[0]))
                code = Keycode.Num0 + (key[0] - '0');
            else if (!Enum.TryParse(key, true, out code) || !Enum.IsDefined(typeof(Keycode), code))
                throw new PhoneException("The phone has no key '" + key + "'.");
            var handled = UiThread.Invoke(() =>
            {
                RequireForeground();
                RequireNoDialog();
                Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, code));
                return Activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, code));
            });
            UiThread.Settle();
            return handled;
        }

        /// <summary>What the fingerprint sensor reports: ok, fail, or cancel (the prompt's button).</summary>
        public static void Finger(FingerReading reading)
        {
            UiThread.Invoke(() => FingerprintSensor.Report(reading));
            UiThread.Settle();
        }

        /// <summary>The back button: it closes the top dialog, else goes to the app.</summary>
        public static void Back()
        {
            UiThread.Invoke(() =>
            {
                RequireForeground();
                var dialog = Dialogs.Pending.LastOrDefault();
                if (dialog != null)
                    dialog.Dismiss();
                else if (FingerprintSensor.NegativeText != null)
                    FingerprintSensor.CancelAll();
                else
                    Activity.OnBackPressed();
            });
            UiThread.Settle();
        }

        /// <summary>Pulls the page's refresh view down.</summary>
        public static void PullToRefresh()
        {
            UiThread.Invoke(() =>
            {
                ScreenItems();
                var refresh = Descendants(FormsHost.CurrentPage).OfType<RefreshView>().FirstOrDefault(v => v.IsEnabled)
                    ?? throw new PhoneException("Nothing on the screen can be pulled to refresh.");
                Touch(() => refresh.IsRefreshing = true);
            });
            UiThread.Settle();
        }

        /// <summary>The app goes to the background: OnPause, OnStop (the system dismisses a fingerprint prompt).</summary>
        public static void Sleep()
        {
            UiThread.Invoke(() =>
            {
                RequireRunning();
                if (state != State.Resumed)
                    return;
                FingerprintSensor.CancelAll();
                Activity.PerformPause();
                Activity.PerformStop();
                state = State.Stopped;
            });
            UiThread.Settle();
        }

        /// <summary>The app comes back: OnRestart, OnStart, OnResume; a finished app is launched again.</summary>
        public static void Resume()
        {
            if (Activity == null || state == State.Destroyed)
            {
                if (activityType == null)
                    throw new PhoneException("The app was never launched.");
                Start(activityType);
                return;
            }
            UiThread.Invoke(() =>
            {
                if (state != State.Stopped)
                    return;
                Activity.PerformRestart();
                Activity.PerformStart();
                Activity.PerformResume();
                state = State.Resumed;
            });
            UiThread.Settle();
        }

        /// <summary>Lets time pass: the phone's clock moves on (Forms timers fire), and the app's own delays run for up to RealWaitLimit of real time.</summary>
        public static void Wait(TimeSpan span)
        {
            // Under libfaketime (the Device starts the app so), the app's own clock moves too. The
            // runtime's timer thread sleeps in real time until the next delay it knew of, and no
            // new delay wakes it once the move has made that one overdue: a short timer, started
            // before the move and kept while the app runs, wakes it, so the delays come due now.
            using (new System.Threading.Timer(_ => { }, null, 0, 50))
            {
                var clock = Environment.GetEnvironmentVariable("FAKETIME_TIMESTAMP_FILE");
                if (clock != null)
                {
                    var offset = double.Parse(File.ReadAllText(clock).Trim().Trim('+', 's'), CultureInfo.InvariantCulture) + span.TotalSeconds;
                    File.WriteAllText(clock, (offset < 0 ? "" : "+") + offset.ToString(CultureInfo.InvariantCulture) + "s");
                }
                UiThread.AdvanceTime(span);
                UiThread.Pump(span < RealWaitLimit ? span : RealWaitLimit);
            }
            UiThread.Settle();
        }

        /// <summary>Activity.Finish: the activity is paused, stopped and destroyed, as Android does.</summary>
        internal static void ActivityFinished(Activity activity)
        {
            UiThread.Post(() =>
            {
                if (activity != Activity || state == State.Destroyed)
                    return;
                if (state == State.Resumed)
                {
                    FingerprintSensor.CancelAll();
                    activity.PerformPause();
                    activity.PerformStop();
                }
                activity.PerformDestroy();
                state = State.Destroyed;
            });
        }

        private static void Touch(Action target)
        {
            Activity.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, null));
            Activity.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, target));
        }

        private static List<Screen.Item> ScreenItems()
        {
            RequireForeground();
            RequireNoDialog();
            var panes = FormsHost.Panes();
            if (panes.Count == 0)
                throw new PhoneException("The screen is blank.");
            return panes.SelectMany(Screen.Items).ToList();
        }

        /// <summary>The visible elements under root.</summary>
        private static IEnumerable<Element> Descendants(Element root)
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return child;
                foreach (var grandchild in Descendants(child))
                    yield return grandchild;
            }
        }

        private static void RequireRunning()
        {
            if (!IsRunning)
                throw new PhoneException("The app is not running.");
        }

        /// <summary>An open dialog (or the fingerprint prompt) takes the touches and keys.</summary>
        private static void RequireNoDialog()
        {
            if (Dialogs.Pending.Count > 0 || FingerprintSensor.NegativeText != null)
                throw new PhoneException("A dialog is open: answer it first.");
        }

        private static void RequireForeground()
        {
            RequireRunning();
            if (!InForeground)
                throw new PhoneException("The app is in the background.");
        }
    }
}
