/*
 * Receives the outcome of one fingerprint authentication and turns it into a Task of bytes that
 * FingerprintCryptoHelper.Crypt awaits. The mode and input given at construction decide what a
 * success does. Encryption puts the cipher's IV in front of the ciphertext, and decryption skips
 * that many leading bytes before decrypting. Errors and unrecognised scans end the task with the
 * app's biometric exception types, except a cancellation error, which leaves the task pending.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using AndroidX.Core.Hardware.Fingerprint;
using Java.Lang;
using Javax.Crypto;
using MobileHR.Data.Exceptions;

namespace MobileHR.Droid.Helpers
{
    public class FingerprintLoginCallback : FingerprintManagerCompat.AuthenticationCallback
    {
        private CipherMode mode;
        private byte[] inputBytes;

        public Task<byte[]> Task
        {
            get { return taskCompletionSource.Task; }
        }
        private TaskCompletionSource<byte[]> taskCompletionSource = new TaskCompletionSource<byte[]>();
        
        public FingerprintLoginCallback(CipherMode mode, byte[] inputBytes) 
            : base()
        {
            this.mode = mode;
            this.inputBytes = inputBytes;
        }

        /// <summary>
        /// The Android binding layer uses this constructor to wrap an existing Java object; mode
        /// and input keep their defaults.
        /// </summary>
        public FingerprintLoginCallback(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        /// <summary>
        /// ErrorCanceled is the code reported when the scan is cancelled; it is skipped so it does
        /// not complete the task. Any other error ends the task as a cancelled login. Unlike the
        /// TrySet calls elsewhere, SetException throws if the task is already complete.
        /// </summary>
        public override void OnAuthenticationError(int errMsgId, ICharSequence errString)
        {
            base.OnAuthenticationError(errMsgId, errString);
            if(errMsgId != (int)Android.Hardware.Fingerprints.FingerprintState.ErrorCanceled)
            {
                taskCompletionSource.SetException(new BiometricCancelledException("Login cancelled."));
            }
        }

        public override void OnAuthenticationFailed()
        {
            base.OnAuthenticationFailed();
            // A single failed scan ends the task. The sensor may keep listening until the caller
            // cancels it, so a later callback finds the task already complete and leaves it.
            taskCompletionSource.TrySetException(new BiometricItemNotFoundException("Fingerprint not recognized. Try again."));
        }

        public override void OnAuthenticationHelp(int helpMsgId, ICharSequence helpString)
        {
            // A help message is only a hint; the sensor keeps listening for the scan that follows.
            base.OnAuthenticationHelp(helpMsgId, helpString);
        }

        /// <summary>
        /// The cipher was already set up by FingerprintCryptoHelper.CreateCipher; after the scan it
        /// is allowed to run DoFinal.
        /// </summary>
        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            try
            {
                var cipher = result.CryptoObject.Cipher;
                byte[] iv = cipher.GetIV();
                switch (mode)
                {
                    // The output is the IV followed by the ciphertext. Example: a 32-byte input is
                    // a multiple of 16, so PKCS7 adds a full block, giving 48 ciphertext bytes and
                    // a result of 16 + 48 = 64 bytes.
                    case CipherMode.EncryptMode:
                        var encryptedBytes = cipher.DoFinal(inputBytes);
                        var combinedEncryptedBytes = new byte[iv.Length + encryptedBytes.Length];
                        System.Array.Copy(iv, 0, combinedEncryptedBytes, 0, iv.Length);
                        System.Array.Copy(encryptedBytes, 0, combinedEncryptedBytes, iv.Length, encryptedBytes.Length);
                        taskCompletionSource.TrySetResult(combinedEncryptedBytes);
                        break;
                    case CipherMode.DecryptMode:
                        // The cipher was initialised with the leading bytes as its IV, so only the
                        // rest is decrypted. For the 64-byte example that is bytes 16 to 63, which
                        // give back the original 32.
                        var decryptedBytes = cipher.DoFinal(inputBytes, iv.Length, inputBytes.Length - iv.Length);
                        taskCompletionSource.TrySetResult(decryptedBytes);
                        break;
                }
            }
            catch (Java.Security.KeyStoreException)
            {
                taskCompletionSource.SetException(new BiometricItemNotFoundException("Could not store the biometric data."));
            }
            catch (Javax.Crypto.BadPaddingException)
            {
                taskCompletionSource.SetException(new BiometricCancelledException("A problem occurred while using the biometric authentication to decrypt the user's settings."));
            }
            catch (Javax.Crypto.IllegalBlockSizeException)
            {
                taskCompletionSource.SetException(new BiometricCancelledException("A problem occurred while using the biometric authentication to decrypt the user's settings."));
            }
            catch (NotSupportedException)
            {
                taskCompletionSource.SetException(new BiometricCancelledException("A problem occurred while using the biometric authentication to decrypt the user's settings."));
            }
            catch (System.Exception ex)
            {
                // Only the message is kept; the original exception type and stack trace are not
                // carried over.
                taskCompletionSource.SetException(new System.Exception(ex.Message));
            }
        }
    }
}
