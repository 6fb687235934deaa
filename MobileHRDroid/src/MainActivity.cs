using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace MobileHR.Droid
{
    /// <summary>
    /// The app's one activity. Instance is set before the app is loaded, because the App
    /// constructor already reaches the platform code that uses it.
    /// </summary>
    [Activity(Label = "Evtezo", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Instance = this;
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());

            IdleTimer.StartTimer();
        }

        /// <summary>
        /// Every touch counts as activity, so the idle logout is pushed back.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            IdleTimer.ResetTimeout();
            return base.DispatchTouchEvent(ev);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Helpers.FingerprintPermissionRequest.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Helpers.BiometricPermissionRequest.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
