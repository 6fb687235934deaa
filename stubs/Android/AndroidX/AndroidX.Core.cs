// Stands in for AndroidX.Core (Xamarin.AndroidX.Core bindings): permission checks and requests
// (the app's permissions are granted), FileProvider content URIs for authorities the app
// declares, AndroidX's CancellationSignal, and FingerprintManagerCompat, which listens to the
// phone's sensor (AndroidHost.FingerprintSensor) without any prompt of its own.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidHost;
using Java.Lang;
using Javax.Crypto;

namespace AndroidX.Core.Content
{
    public class ContextCompat
    {
        protected ContextCompat()
        {
        }

        public static Permission CheckSelfPermission(Context context, string permission) => PhoneSystem.CheckPermission(permission);
    }

    public class FileProvider : ContentProvider
    {
        /// <summary>content://AUTHORITY/root/PATH, for an authority the app's manifest declares.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!PhoneSystem.Package.ProviderAuthorities.Contains(authority))
                throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            // Every file maps to "root" followed by its absolute path, whatever paths the provider
            // declares, and no path is refused; Android's FileProvider names files by their
            // configured roots and throws IllegalArgumentException for a file outside them.
            return Android.Net.Uri.Parse("content://" + authority + "/root" + file.AbsolutePath);
        }
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        protected ActivityCompat()
        {
        }

        /// <summary>The phone grants the permissions and tells the activity later, as Android does.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = permissions.Select(PhoneSystem.CheckPermission).ToArray();
            UiThread.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}

namespace AndroidX.Core.OS
{
    public sealed class CancellationSignal : Java.Lang.Object
    {
        private Action listener;

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            Action run;
            lock (this)
            {
                if (IsCanceled)
                    return;
                IsCanceled = true;
                run = listener;
                listener = null;
            }
            run?.Invoke();
        }

        internal void OnCancel(Action action)
        {
            lock (this)
            {
                if (!IsCanceled)
                {
                    listener = action;
                    return;
                }
            }
            action();
        }
    }
}

namespace AndroidX.Core.Hardware.Fingerprint
{
    public sealed class FingerprintManagerCompat : Java.Lang.Object
    {
        private const int ErrorCanceled = 5;
        private const int ErrorUserCanceled = 10;

        private FingerprintManagerCompat()
        {
        }

        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

        /// <summary>
        /// Listens until a match, an error or a cancel of the signal; a miss is reported and it
        /// keeps listening. Callbacks run on the UI thread (the handler is the main looper's).
        /// </summary>
        public void Authenticate(CryptoObject crypto, int flags, AndroidX.Core.OS.CancellationSignal cancel, AuthenticationCallback callback, Android.OS.Handler handler)
        {
            if (cancel != null && cancel.IsCanceled)
                return;
            FingerprintSensor.Session session = null;
            session = new FingerprintSensor.Session(
                "FINGERPRINT (the sensor is listening)",
                null,
                reading =>
                {
                    switch (reading)
                    {
                        case FingerReading.Ok:
                            // A match sets crypto.Cipher.Authorized, so crypto must not be null
                            // here, while AndroidX accepts a null CryptoObject.
                            crypto.Cipher.Authorized = true;
                            session.End();
                            UiThread.Post(() => callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto)));
                            break;
                        case FingerReading.Fail:
                            // Misses never lead to a lockout here; Android stops listening with
                            // FINGERPRINT_ERROR_LOCKOUT after five failed attempts in a row.
                            UiThread.Post(() => callback.OnAuthenticationFailed());
                            break;
                        default:
                            session.End();
                            UiThread.Post(() => callback.OnAuthenticationError(ErrorUserCanceled, new Java.Lang.String("Fingerprint operation canceled by the user.")));
                            break;
                    }
                },
                () => UiThread.Post(() => callback.OnAuthenticationError(ErrorCanceled, new Java.Lang.String("Fingerprint operation canceled."))));
            cancel?.OnCancel(() => session.Cancel());
            FingerprintSensor.Start(session);
        }

        public sealed class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Cipher cipher)
            {
                Cipher = cipher;
            }

            public Cipher Cipher { get; }
        }

        public sealed class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto)
            {
                CryptoObject = crypto;
            }

            public CryptoObject CryptoObject { get; }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            protected AuthenticationCallback()
            {
            }

            protected AuthenticationCallback(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual void OnAuthenticationError(int errMsgId, ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationHelp(int helpMsgId, ICharSequence helpString)
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }
    }
}
