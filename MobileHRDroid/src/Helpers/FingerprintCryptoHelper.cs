/*
 * Encrypts and decrypts bytes with an AES-CBC key in the Android keystore that needs user
 * authentication, so each operation finishes only after a fingerprint scan. Encrypt and Decrypt
 * both go through Crypt. Crypt builds a fresh helper, which loads the keystore, then gets or
 * creates the key, initialises a cipher and hands it to the fingerprint manager inside a crypto
 * object. FingerprintLoginCallback runs the cipher once the scan succeeds, and Crypt awaits that
 * callback's task. One static cancellation signal is shared by every authentication and is
 * replaced after StopListeningAuthentication cancels it.
 */
using System.Threading.Tasks;
using AndroidX.Core.Hardware.Fingerprint;
using Android.Security.Keystore;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;
using AndroidX.Core.OS;

namespace MobileHR.Droid.Helpers
{
    public class FingerprintCryptoHelper
    {
        private static readonly string KEY_NAME = "au.com.altadex.fingerprint_authentication_key";
        private static readonly string KEYSTORE_NAME = "AndroidKeyStore";
        private static readonly string KEY_ALGORITHM = KeyProperties.KeyAlgorithmAes;
        private static readonly string BLOCK_MODE = KeyProperties.BlockModeCbc;
        private static readonly string ENCRYPTION_PADDING = KeyProperties.EncryptionPaddingPkcs7;
        private static readonly string TRANSFORMATION = KEY_ALGORITHM + "/" + BLOCK_MODE + "/" + ENCRYPTION_PADDING;
        /// <summary>
        /// The callback puts the IV in front of the ciphertext, so on decryption the first 16 input
        /// bytes are read back as the IV.
        /// </summary>
        private const int AES_IV_LENGTH_BYTES = 16;
        private readonly KeyStore _keystore;
        private static CancellationSignal cancellationSignal = new CancellationSignal();

        /// <summary>
        /// Instances exist only inside Crypt. The Android keystore is opened with Load(null)
        /// because it takes no stream or password.
        /// </summary>
        private FingerprintCryptoHelper()
        {
            _keystore = KeyStore.GetInstance(KEYSTORE_NAME);
            _keystore.Load(null);
        }

        public static async Task<byte[]> Encrypt(byte[] inputBytes)
        {
            return await Crypt(CipherMode.EncryptMode, inputBytes);
        }

        public static async Task<byte[]> Decrypt(byte[] inputBytes)
        {
            return await Crypt(CipherMode.DecryptMode, inputBytes);
        }

        private static async Task<byte[]> Crypt(CipherMode mode, byte[] inputBytes)
        {
            // Each call makes a new helper, so each operation reloads the keystore.
            var helper = new FingerprintCryptoHelper();

            var context = MainActivity.Instance.ApplicationContext;
            // These objects are disposed only after the awaited task finishes, so they stay alive
            // while the sensor is listening.
            using (var fingerprintManager = FingerprintManagerCompat.From(context))
            using (var authenticationCallback = new FingerprintLoginCallback(mode, inputBytes))
            using (var cipher = helper.CreateCipher(mode, inputBytes))
            using (var cryptoObject = new FingerprintManagerCompat.CryptoObject(cipher))
            {
                fingerprintManager.Authenticate(cryptoObject, 0, cancellationSignal, authenticationCallback, null);
                return await authenticationCallback.Task;
            }
        }

        /// <summary>
        /// For encryption the cipher chooses its own random IV; for decryption the IV comes from
        /// the front of the input. If the keystore reports the key as permanently invalidated, the
        /// entry is deleted and the method calls itself once with retry false, so GetKey creates a
        /// new key. A second failure is wrapped and thrown.
        /// </summary>
        private Cipher CreateCipher(CipherMode mode, byte[] inputBytes, bool retry = true)
        {
            var key = GetKey();
            var cipher = Cipher.GetInstance(TRANSFORMATION);
            try
            {
                if (mode == CipherMode.EncryptMode)
                {
                    cipher.Init(mode, key);
                }
                else
                {
                    // The input must hold at least 16 bytes here.
                    var ivParams = new Javax.Crypto.Spec.IvParameterSpec(inputBytes, 0, AES_IV_LENGTH_BYTES);
                    cipher.Init(mode, key, ivParams);
                }
            }
            catch (Android.Security.Keystore.KeyPermanentlyInvalidatedException exception)
            {
                // https://stackoverflow.com/questions/32374385/android-m-keypermanentlyinvalidatedexception
                _keystore.DeleteEntry(KEY_NAME);
                if (retry)
                {
                    return CreateCipher(mode, inputBytes, false);
                }
                else
                {
                    throw new System.Exception("Could not create the cipher for fingerprint authentication.", exception);
                }
            }
            return cipher;
        }

        /// <summary>
        /// Creates the key on first use, or again after an invalidated one was deleted. Android
        /// keystore keys have no entry password, hence the null.
        /// </summary>
        private IKey GetKey()
        {
            if (!_keystore.IsKeyEntry(KEY_NAME))
            {
                CreateKey();
            }
            return _keystore.GetKey(KEY_NAME, null);
        }

        private void CreateKey()
        {

            var keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KEYSTORE_NAME);
            // The key may only be used with CBC and PKCS7, the same as TRANSFORMATION. Requiring
            // user authentication is why the cipher has to pass through the fingerprint manager
            // before it can run.
            var builder = new KeyGenParameterSpec.Builder(KEY_NAME, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                .SetBlockModes(BLOCK_MODE)
                .SetEncryptionPaddings(ENCRYPTION_PADDING)
                .SetUserAuthenticationRequired(true);
            keyGenerator.Init(builder.Build());
            keyGenerator.GenerateKey();
        }

        /// <summary>
        /// Cancels the current scan on a thread-pool task, then swaps in a new signal so that the
        /// next Crypt call does not get one that is already cancelled.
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
