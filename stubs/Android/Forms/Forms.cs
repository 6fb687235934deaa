// Stands in for the Xamarin.Forms.Platform.Android assembly's Forms, ExportRendererAttribute and
// FormsAppCompatActivity: Forms.Init
// installs the headless Forms platform (AndroidHost.FormsHost), LoadApplication puts the app on
// the screen, and the activity's lifecycle reaches the app (OnStart → Application.SendStart,
// OnPause → SendSleep, OnResume after a pause → SendResume); the back button goes to the pages.
using System;
using AndroidHost;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            FormsHost.Install(activity);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool started;
        private bool paused;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            FormsHost.SetApplication(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (started)
                return;
            started = true;
            application?.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!paused)
                return;
            paused = false;
            application?.SendResume();
        }

        public override void OnBackPressed()
        {
            if (FormsHost.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }
    }
}
