/*
 * Encrypts or decrypts a byte array with an AES/CBC/PKCS7 key kept in the Android keystore,
 * showing a biometric prompt before the cipher may run. Encrypt and Decrypt both go through Crypt.
 * Crypt builds a new helper, which loads the keystore, and checks for face, iris or fingerprint
 * hardware. It then builds the prompt and gets a cipher from CreateCipher, which creates the key
 * through GetKey and CreateKey on first use. The cipher goes into a CryptoObject, and the output
 * comes from the authentication callback's task. Crypt and StopListeningAuthentication share the
 * static cancellation signal.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Biometrics;
using Android.Hardware.Fingerprints;
using Android.OS;
using Android.Security.Keystore;
using Android.Views;
using Java.Security;
using Java.Security.Spec;
using Javax.Crypto;
using Javax.Crypto.Spec;
using Xamarin.Forms;

namespace MobileHR.Droid.Helpers
{
    public class BiometricCryptoHelper
    {
        private static readonly string KEY_NAME = "au.com.altadex.fingerprint_authentication_key";
        private static readonly string KEYSTORE_NAME = "AndroidKeyStore";
        private static readonly string KEY_ALGORITHM = KeyProperties.KeyAlgorithmAes;
        private static readonly string BLOCK_MODE = KeyProperties.BlockModeCbc;
        private static readonly string ENCRYPTION_PADDING = KeyProperties.EncryptionPaddingPkcs7;
        /// <summary>
        /// Resolves to "AES/CBC/PKCS7Padding", which must match the block mode and padding
        /// CreateKey sets on the key, or cipher initialisation is rejected.
        /// </summary>
        private static readonly string TRANSFORMATION = KEY_ALGORITHM + "/" + BLOCK_MODE + "/" + ENCRYPTION_PADDING;

        /// <summary>
        /// Shared by every prompt. StopListeningAuthentication cancels it and replaces it, so later
        /// prompts start with a signal that is not cancelled.
        /// </summary>
        private static CancellationSignal cancellationSignal = new CancellationSignal();

        /// <summary>
        /// AES has a 16-byte block, which is the length of a CBC IV. Decryption reads the IV from
        /// the first 16 bytes of its input.
        /// </summary>
        private const int AES_IV_LENGTH_BYTES = 16; // Use instead of importing AES class into Xamarin Forms project.

        private readonly KeyStore _keystore;

        /// <summary>
        /// Only Crypt creates instances. Load(null) opens the Android keystore with no stream,
        /// which must happen before IsKeyEntry, GetKey or DeleteEntry.
        /// </summary>
        private BiometricCryptoHelper()
        {
            _keystore = KeyStore.GetInstance(KEYSTORE_NAME);
            _keystore.Load(null);
        }

        public static async Task<byte[]> Encrypt(byte[] inputBytes)
            => await Crypt(CipherMode.EncryptMode, inputBytes);

        public static async Task<byte[]> Decrypt(byte[] inputBytes)
        {
            return await Crypt(CipherMode.DecryptMode, inputBytes);
        }

        /// <summary>
        /// Throws when no biometric hardware is found. Otherwise it returns the callback's bytes,
        /// or null when any exception is raised while authenticating or awaiting. Errors from
        /// CreateCipher happen before the try block, so they still reach the caller.
        /// </summary>
        private static async Task<byte[]> Crypt(CipherMode mode, byte[] inputBytes)
        {
            var helper = new BiometricCryptoHelper();

            if (!helper.IsSupported)
            {
                throw new Exception("This device does not have support for logging in with a face, iris or fingerprint.");
            }

            // MainActivity.Instance must already be set, or this throws before any prompt is
            // shown.
            var context = MainActivity.Instance.ApplicationContext;

            // Tapping the negative button runs OnButtonClick, which sends the "BiometricCancelled"
            // message to the Forms app.
            var biometricPrompt = new BiometricPrompt.Builder(context)
                .SetTitle("Log in")
                .SetSubtitle("Log in with your " + helper.BiometricAuthType)
                .SetNegativeButton("Login with PIN", context.MainExecutor, new OnButtonClick())
                .Build();

            var cipher = helper.CreateCipher(mode, inputBytes);

            byte[] outputBytes = null;
            // The empty catch leaves outputBytes null, so callers must check for null to detect a
            // cancelled or failed prompt.
            try
            {
                using (var cryptoObject = new BiometricPrompt.CryptoObject(cipher))
                using (var callback = new BiometricAuthenticationCallback(mode, inputBytes))
                {
                    biometricPrompt.Authenticate(cryptoObject, cancellationSignal, context.MainExecutor, callback);

                    // The static signal is the one StopListeningAuthentication cancels. The
                    // crypto object and callback are disposed only after the callback's task
                    // finishes.
                    outputBytes = await callback.Task;
                }
            }
            catch (Exception) { }

            return outputBytes;
        }

        /// <summary>
        /// True if any one of the three features is present. Crypt refuses to prompt when none is.
        /// </summary>
        private bool IsSupported
        {
            get
            {
                var packageManager = Android.App.Application.Context.PackageManager;

                return packageManager.HasSystemFeature("android.hardware.biometrics.face") ||
                       packageManager.HasSystemFeature("android.hardware.biometrics.iris") ||
                       packageManager.HasSystemFeature("android.hardware.fingerprint");
            }
        }

        /// <summary>
        /// Fingerprint is checked first, so a device with both fingerprint and face reports
        /// "fingerprint". With no feature the result is empty and the subtitle reads "Log in with
        /// your ".
        /// </summary>
        public string BiometricAuthType
        {
            get
            {
                var packageManager = Android.App.Application.Context.PackageManager;

                if (packageManager.HasSystemFeature("android.hardware.fingerprint"))
                    return "fingerprint";

                if (packageManager.HasSystemFeature("android.hardware.biometrics.face"))
                    return "face";

                if (packageManager.HasSystemFeature("android.hardware.biometrics.iris"))
                    return "iris";

                return string.Empty;
            }
        }

        /// <summary>
        /// Encryption lets the cipher generate its own IV, while decryption takes it from the
        /// input. If the keystore reports the key permanently invalidated, the entry is deleted and
        /// the method retries once with retry false. GetKey then generates a new key. Data
        /// encrypted under the deleted key cannot be decrypted with the new one. A second
        /// invalidation throws, with the keystore error attached.
        /// </summary>
        private Cipher CreateCipher(CipherMode mode, byte[] inputBytes, bool retry = true)
        {
            var key = GetKey();

            var cipher = Cipher.GetInstance(TRANSFORMATION);
            try
            {
                if (mode == CipherMode.DecryptMode)
                {
                    // For a 48-byte input, the IV is bytes 0 to 15.
                    var spec = new IvParameterSpec(inputBytes, 0, AES_IV_LENGTH_BYTES);
                    cipher.Init(mode, key, spec);
                }
                else
                {
                    cipher.Init(mode, key);
                }
            }
            catch (Android.Security.Keystore.KeyPermanentlyInvalidatedException exception)
            {
                _keystore.DeleteEntry(KEY_NAME);
                if (retry)
                {
                    return CreateCipher(mode, inputBytes, false);
                }
                else
                {
                    throw new Exception("Could not create the cipher for fingerprint authentication.", exception);
                }
            }

            return cipher;
        }

        /// <summary>
        /// Creates the key lazily. The null password is passed because Android keystore entries
        /// have no password.
        /// </summary>
        private IKey GetKey()
        {
            if (!_keystore.IsKeyEntry(KEY_NAME))
            {
                CreateKey();
            }

            return _keystore.GetKey(KEY_NAME, null);
        }

        /// <summary>
        /// SetUserAuthenticationRequired(true) with no validity duration makes each use of the key
        /// need fresh authentication. That is why Crypt passes the cipher through a BiometricPrompt
        /// CryptoObject.
        /// </summary>
        private void CreateKey()
        {
            var keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KEYSTORE_NAME);

            var keyGenParameterSpec = new Android.Security.Keystore.KeyGenParameterSpec.Builder(KEY_NAME, Android.Security.Keystore.KeyStorePurpose.Encrypt | Android.Security.Keystore.KeyStorePurpose.Decrypt)
                .SetBlockModes(BLOCK_MODE)
                .SetEncryptionPaddings(ENCRYPTION_PADDING)
                .SetUserAuthenticationRequired(true)
                .Build();

            keyGenerator.Init(keyGenParameterSpec);
            keyGenerator.GenerateKey();
        }

        internal class OnButtonClick : Java.Lang.Object, IDialogInterfaceOnClickListener
        {
            public void OnClick(IDialogInterface dialog, int which)
            {
                Xamarin.Forms.MessagingCenter.Send(Xamarin.Forms.Application.Current as App, "BiometricCancelled");
            }
        }

        /// <summary>
        /// Runs on the thread pool. It cancels whatever prompt is using the current signal and
        /// installs a new one for the next Crypt call.
        /// </summary>
        public static void StopListeningAuthentication()
        {
            Task.Run(() =>
            {
                if (cancellationSignal != null)
                {
                    cancellationSignal.Cancel();
                    cancellationSignal = new CancellationSignal();
                }

            });
        }
    }
}
