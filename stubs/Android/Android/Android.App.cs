// Stands in for Android.App (Mono.Android): Activity with its lifecycle, the Application context,
// the keyguard (the phone has a secure screen lock) and the manifest attributes MobileHRDroid carries.
// The phone (AndroidHost.Phone) drives the lifecycle as Android does.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidHost;

namespace Android.App
{
    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        /// <summary>The view that receives key events.</summary>
        public View CurrentFocus { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>Nothing in the app took the back press: the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>Each touch goes through here; a tap reaches its view when the finger lifts.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            if (ev.Action == MotionEventActions.Up)
                ev.Deliver();
            return true;
        }

        /// <summary>Keys go to the focused view.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            var focus = CurrentFocus;
            if (focus == null)
                return false;
            return e.Action == KeyEventActions.Down ? focus.OnKeyDown(e.KeyCode, e) : focus.OnKeyUp(e.KeyCode, e);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Phone.ActivityFinished(this);
        }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
    }

    public class Application : Context
    {
        private static Application current;

        internal Application()
        {
        }

        /// <summary>The app's application context.</summary>
        public static Context Context => current ??= new Application();
    }

    public class KeyguardManager : Java.Lang.Object
    {
        internal KeyguardManager()
        {
        }

        /// <summary>The phone has a PIN screen lock.</summary>
        public bool IsKeyguardSecure => true;
    }

    /// <summary>Declares an activity in the app's manifest; the main launcher is the one the phone starts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }
}
