// Stands in for Android.Hardware.Biometrics and Android.Hardware.Fingerprints (Mono.Android):
// the phone has a fingerprint sensor with a finger enrolled. BiometricPrompt shows the system
// prompt and calls back as the phone's sensor reports (AndroidHost.FingerprintSensor: the
// phone's "finger ok|fail|cancel"); cancelling its signal stops it.
using System;
using Android.Content;
using AndroidHost;
using Java.Lang;
using Java.Util.Concurrent;
using Javax.Crypto;

namespace Android.Hardware.Biometrics
{
    public enum BiometricCode
    {
        Success = 0,
        ErrorHwUnavailable = 1,
        ErrorNoneEnrolled = 11,
        ErrorNoHardware = 12
    }

    public enum BiometricErrorCode
    {
        HwUnavailable = 1,
        UnableToProcess = 2,
        Timeout = 3,
        NoSpace = 4,
        Canceled = 5,
        Lockout = 7,
        Vendor = 8,
        LockoutPermanent = 9,
        UserCanceled = 10,
        NoBiometrics = 11,
        HwNotPresent = 12
    }

    public enum BiometricAcquiredStatus
    {
        Good = 0,
        Partial = 1,
        Insufficient = 2,
        ImagerDirty = 3,
        TooSlow = 4,
        TooFast = 5,
        Vendor = 6
    }

    public class BiometricManager : Java.Lang.Object
    {
        internal BiometricManager()
        {
        }

        /// <summary>The sensor is there and a finger is enrolled.</summary>
        public BiometricCode CanAuthenticate() => BiometricCode.Success;
    }

    public class BiometricPrompt : Java.Lang.Object
    {
        private const int ButtonNegative = -2;
        private const int MaxFailures = 5;
        private readonly Builder builder;

        private BiometricPrompt(Builder builder)
        {
            this.builder = builder;
        }

        /// <summary>Shows the prompt; it stays until the sensor reports a match, too many misses, the negative button, or a cancel.</summary>
        public void Authenticate(CryptoObject crypto, Android.OS.CancellationSignal cancel, IExecutor executor, AuthenticationCallback callback)
        {
            // A null crypto is not checked here, unlike Android, which throws
            // IllegalArgumentException at once; here it fails only when a finger matches and the
            // Cipher is read.
            if (cancel.IsCanceled)
                return;
            var failures = 0;
            FingerprintSensor.Session session = null;
            session = new FingerprintSensor.Session(
                "FINGERPRINT " + builder.Title + ": " + builder.Subtitle + " [" + builder.NegativeText + "]",
                builder.NegativeText,
                reading =>
                {
                    // Only ok, fail and other readings exist, so OnAuthenticationHelp is never
                    // called here, unlike Android, which can report hints such as a partial read
                    // or a dirty sensor.
                    switch (reading)
                    {
                        case FingerReading.Ok:
                            // Authorized is this stub's own flag; javax.crypto.Cipher has no such
                            // member, and on Android a successful prompt instead lets the keystore
                            // key be used.
                            crypto.Cipher.Authorized = true;
                            session.End();
                            executor.Run(() => callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto)));
                            break;
                        case FingerReading.Fail:
                            if (++failures < MaxFailures)
                            {
                                executor.Run(() => callback.OnAuthenticationFailed());
                            }
                            else
                            {
                                session.End();
                                executor.Run(() => callback.OnAuthenticationError(BiometricErrorCode.Lockout, new Java.Lang.String("Too many attempts. Try again later.")));
                            }
                            break;
                        default:
                            // The negative button: its listener hears the click; the callback hears nothing.
                            session.End();
                            builder.NegativeExecutor.Run(() => builder.NegativeListener.OnClick(null, ButtonNegative));
                            break;
                    }
                },
                () => executor.Run(() => callback.OnAuthenticationError(BiometricErrorCode.Canceled, new Java.Lang.String("Fingerprint operation canceled."))));
            cancel.OnCancel(() => session.Cancel());
            FingerprintSensor.Start(session);
        }

        public class Builder : Java.Lang.Object
        {
            internal string Title;
            internal string Subtitle;
            internal string NegativeText;
            internal IExecutor NegativeExecutor;
            internal Android.Content.IDialogInterfaceOnClickListener NegativeListener;

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Builder SetSubtitle(string subtitle)
            {
                Subtitle = subtitle;
                return this;
            }

            public Builder SetNegativeButton(string text, IExecutor executor, Android.Content.IDialogInterfaceOnClickListener listener)
            {
                NegativeText = text;
                NegativeExecutor = executor;
                NegativeListener = listener;
                return this;
            }

            public BiometricPrompt Build()
            {
                if (string.IsNullOrEmpty(Title) || NegativeListener == null)
                    throw new ArgumentException("Title and negative button must be set");
                return new BiometricPrompt(this);
            }
        }

        public sealed class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Cipher cipher)
            {
                Cipher = cipher;
            }

            public Cipher Cipher { get; }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto)
            {
                CryptoObject = crypto;
            }

            public CryptoObject CryptoObject { get; }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError([Android.Runtime.GeneratedEnum] BiometricErrorCode errorCode, ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationHelp([Android.Runtime.GeneratedEnum] BiometricAcquiredStatus helpCode, ICharSequence helpString)
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }
        }
    }
}

namespace Android.Hardware.Fingerprints
{
    public enum FingerprintState
    {
        ErrorHwUnavailable = 1,
        ErrorUnableToProcess = 2,
        ErrorTimeout = 3,
        ErrorNoSpace = 4,
        ErrorCanceled = 5,
        ErrorLockout = 7,
        ErrorVendor = 8,
        ErrorLockoutPermanent = 9,
        ErrorUserCanceled = 10
    }
}
