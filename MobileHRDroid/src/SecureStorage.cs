/*
 * Keeps the app's secret values in a password-protected Java keystore saved to isolated storage,
 * with the password derived from the user's PIN and salt. InitializeSecureStorage or
 * AttemptBiometricsAuthentication must run first, because they set the keyStore and protection
 * fields that Store, Retrieve, Delete and Contains use. For biometric login, EnrolBiometrics
 * encrypts the derived password through a crypto helper and writes it to a second file.
 * AttemptBiometricsAuthentication decrypts that file after a scan and opens the keystore with the
 * result. Android Q and later use the biometric helpers; older versions use the fingerprint ones.
 * A static lock guards the keystore file.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Javax.Crypto;
using System.Security.Cryptography;
using Java.Security;
using Convert = System.Convert;
using FileMode = System.IO.FileMode;
using IOException = System.IO.IOException;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using MobileHR.Data;
using MobileHR.Droid.Helpers;
using MobileHR.Data.Exceptions;

[assembly: Xamarin.Forms.Dependency(typeof(MobileHR.Droid.SecureStorage))]
namespace MobileHR.Droid
{

    public class SecureStorage : ISecureStorage
    {
        private const string StorageFile = "KeyVaultStorage";
        private const string BiometricStorageFile = "FingerprintStorage";
        private KeyStore keyStore;
        private KeyStore.PasswordProtection protection;
        public static Task FingerprintTask;

        private static readonly object FileLock = new object();

        /// <summary>
        /// Each access asks for the application's isolated store again.
        /// </summary>
        private static IsolatedStorageFile File
        {
            get
            {
                return IsolatedStorageFile.GetUserStoreForApplication();
            }
        }
        public bool Exists()
        {
            return File.FileExists(StorageFile);
        }

        public void Reset()
        {
            lock (FileLock)
            {
                if (Exists())
                {
                    File.DeleteFile(StorageFile);
                }
            }
        }

        public void InitializeSecureStorage(string pin, string salt)
        {
            var password = DerivePassword(pin, salt);
            InitialiseSecureStorage(password);
        }

        private const string BIOMETRIC_KEY = "au.com.altadex.fingerprint";

        /// <summary>
        /// Loads the saved file with the password, or starts an empty keystore, then saves at once
        /// so the file exists after this call. A password that does not match the saved file makes
        /// Load throw.
        /// </summary>
        private void InitialiseSecureStorage(char[] password)
        {
            keyStore = KeyStore.GetInstance(KeyStore.DefaultType);
            protection = new KeyStore.PasswordProtection(password);
            lock (FileLock)
            {
                if (File.FileExists(StorageFile))
                {
                    using (var stream = new IsolatedStorageFileStream(StorageFile, FileMode.Open, System.IO.FileAccess.Read, File))
                    {
                        keyStore.Load(stream, password);
                    }
                }
                else
                {
                    keyStore.Load(null, password);
                }
            }

            Save();
        }

        /// <summary>
        /// Wraps plain bytes as a secret key so they can be stored in a SecretKeyEntry and read
        /// back through GetEncoded.
        /// </summary>
        private class SecureData : Java.Lang.Object, ISecretKey
        {
            private const string Raw = "RAW";
            private readonly byte[] data;

            public SecureData(byte[] dataBytes)
            {
                data = dataBytes;
            }

            public string Algorithm => Raw;

            public string Format => Raw;

            public byte[] GetEncoded()
            {
                return data;
            }
        }

        /// <summary>
        /// Every write saves the whole keystore to the file. Storing under an existing key replaces
        /// its entry.
        /// </summary>
        public void Store(string key, byte[] dataBytes)
        {
            keyStore.SetEntry(key, new KeyStore.SecretKeyEntry(new SecureData(dataBytes)), protection);
            Save();
        }

        public byte[] Retrieve(string key)
        {
            // A missing key returns null; an entry that is not a secret key entry throws.
            if (!keyStore.ContainsAlias(key))
                return null;

            var entry = keyStore.GetEntry(key, protection) as KeyStore.SecretKeyEntry;
            if (entry == null)
                throw new Exception($"No entry found for key {key}.");

            return entry.SecretKey.GetEncoded();
        }

        public void Delete(string key)
        {
            keyStore.DeleteEntry(key);
            Save();
        }

        public bool Contains(string key)
        {
            return keyStore.ContainsAlias(key);
        }

        /// <summary>
        /// Uses PBKDF2 with the Rfc2898DeriveBytes defaults. The 128 derived bytes become 172
        /// base64 characters. The same PIN and salt always give the same password, which is what
        /// lets the saved keystore be reopened.
        /// </summary>
        private char[] DerivePassword(string pin, string salt)
        {
            var pbkdf2 = new Rfc2898DeriveBytes(pin, Encoding.UTF8.GetBytes(salt));
            var derivedBytes = pbkdf2.GetBytes(128);
            var derivedBase64 = Convert.ToBase64String(derivedBytes);
            return derivedBase64.ToCharArray();
        }

        private void Save()
        {
            lock (FileLock)
            {
                // FileMode.Create truncates the file, so it always holds the whole current
                // keystore.
                using (var stream = new IsolatedStorageFileStream(StorageFile, FileMode.Create, System.IO.FileAccess.Write, File))
                {
                    keyStore.Store(stream, protection.GetPassword());
                }
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// The biometric file must exist, since FileMode.Open throws otherwise, so EnrolBiometrics
        /// has to have run. The decrypted bytes are the UTF-8 form of the base64 password, so they
        /// decode back to the characters DerivePassword produced and open the keystore just as the
        /// PIN would.
        /// </summary>
        public async Task AttemptBiometricsAuthentication()
        {
            var permissionGranted = false;
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
            {
                permissionGranted = await new BiometricPermissionRequest().CheckAndRequestPermission();
            }
            else
            {
                permissionGranted = await new FingerprintPermissionRequest().CheckAndRequestPermission();
            }
            if (!permissionGranted)
                throw new Exception("You have denied Evtezo permission to use the fingerprint scanner.");

            byte[] encryptedPasswordBytes;
            using (var stream = new IsolatedStorageFileStream(BiometricStorageFile, FileMode.Open, System.IO.FileAccess.Read, File))
            {
                // The buffer is sized from the stream length and filled with a single read.
                var length = (int)stream.Length;
                encryptedPasswordBytes = new byte[length];
                stream.Read(encryptedPasswordBytes, 0, length);
            }

            byte[] passwordBytes;
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
            {
                passwordBytes = await BiometricCryptoHelper.Decrypt(encryptedPasswordBytes);
            }
            else
            {
                passwordBytes = await FingerprintCryptoHelper.Decrypt(encryptedPasswordBytes);
            }
            var password = Encoding.UTF8.GetChars(passwordBytes);
            InitialiseSecureStorage(password);
        }

        /// <summary>
        /// On Q and later, BiometricManager decides. Earlier versions need fingerprint hardware and
        /// a secure lock screen. When the result is true, reason is empty.
        /// </summary>
        public bool CanEnrolBiometrics(out string reason)
        {
            var context = MainActivity.Instance.ApplicationContext;

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
            {
                var biometricManager = (Android.Hardware.Biometrics.BiometricManager)context.GetSystemService(Java.Lang.Class.FromType(typeof(Android.Hardware.Biometrics.BiometricManager)));
                var capability = biometricManager.CanAuthenticate();
                // Any result other than Success gets the same reason, whatever the cause.
                if (capability != Android.Hardware.Biometrics.BiometricCode.Success)
                {
                    reason = "This device does not support biometric login.";
                    return false;
                }
            }
            else
            {
                var hasFingerprint = context.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureFingerprint);
                if (!hasFingerprint)
                {
                    reason = "This device does not support fingerprint login.";
                    return false;
                }

                KeyguardManager keyGuardManager = (KeyguardManager)context.GetSystemService(Java.Lang.Class.FromType(typeof(KeyguardManager)));
                if (!keyGuardManager.IsKeyguardSecure)
                {
                    reason = "A screen lock must be configured to use biometric login.";
                    return false;
                }
            }

            reason = string.Empty;
            return true;
        }

        /// <summary>
        /// Derives the password, checks the device and the permission, encrypts, and writes the
        /// file. The keystore does not need to be open for this. FileMode.Create replaces any
        /// earlier enrolment.
        /// </summary>
        public async Task EnrolBiometrics(string pin, string salt)
        {
            var password = DerivePassword(pin, salt);

            if (!CanEnrolBiometrics(out var reason))
            {
                throw new Exception(reason);
            }

            var permissionGranted = false;
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
            {
                permissionGranted = await new BiometricPermissionRequest().CheckAndRequestPermission();
            }
            else
            {
                permissionGranted = await new FingerprintPermissionRequest().CheckAndRequestPermission();
            }
            if (!permissionGranted)
                throw new Exception("You have denied Evtezo permission to use the fingerprint scanner.");

            // Base64 characters take one UTF-8 byte each, so 172 bytes are encrypted. With the
            // fingerprint helper, PKCS7 pads these to 176, and the 16-byte IV in front makes 192
            // bytes written.
            var passwordBytes = Encoding.UTF8.GetBytes(password);

            byte[] encryptedPasswordBytes;
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
            {
                encryptedPasswordBytes = await BiometricCryptoHelper.Encrypt(passwordBytes);
            }
            else
            {
                encryptedPasswordBytes = await FingerprintCryptoHelper.Encrypt(passwordBytes);
            }

            using (var stream = new IsolatedStorageFileStream(BiometricStorageFile, FileMode.Create, System.IO.FileAccess.Write, File))
            {
                stream.Write(encryptedPasswordBytes, 0, encryptedPasswordBytes.Length);
            }
        }

        /// <summary>
        /// Stops the scan of the helper that matches the Android version, the same choice the other
        /// biometric methods make.
        /// </summary>
        public void CancelDecryption()
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
            {
                BiometricCryptoHelper.StopListeningAuthentication();
            }
            else
            {
                FingerprintCryptoHelper.StopListeningAuthentication();
            }
        }
    }
}
