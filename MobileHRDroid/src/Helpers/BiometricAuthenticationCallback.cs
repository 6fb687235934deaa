/*
 * Turns an Android biometric prompt's callbacks into an awaitable task that yields bytes run
 * through the cipher the prompt unlocked. The caller builds it with a mode and input bytes, hands
 * it to the prompt and awaits Task. On success the cipher either encrypts the input and puts its
 * IV in front, or decrypts input whose leading bytes are that IV. Cipher failures and prompt
 * errors complete the task with an exception instead.
 */
using Android.Hardware.Biometrics;
using Javax.Crypto;
using System;
using System.Threading.Tasks;

namespace MobileHR.Droid.Helpers
{
    public class BiometricAuthenticationCallback : BiometricPrompt.AuthenticationCallback
    {
        private CipherMode mode;
        private byte[] inputBytes;

        /// <summary>
        /// One of the callbacks completes this when the prompt ends, and Task lets the caller await
        /// that outcome.
        /// </summary>
        private TaskCompletionSource<byte[]> taskCompletionSource = new TaskCompletionSource<byte[]>();
        public Task<byte[]> Task => taskCompletionSource.Task;

        public BiometricAuthenticationCallback(CipherMode mode, byte[] inputBytes)
        {
            this.mode = mode;
            this.inputBytes = inputBytes;
        }

        public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
        {
            base.OnAuthenticationSucceeded(result);

            try
            {
                // The IV is read before DoFinal so encryption can put it in front of its output
                // and decryption knows how many leading bytes to skip.
                var iv = result.CryptoObject.Cipher.GetIV();

                if (mode == CipherMode.EncryptMode)
                {
                    var encryptedBytes = result.CryptoObject.Cipher.DoFinal(inputBytes);
                    // The output is the IV followed by the ciphertext: a 12-byte IV and 20 bytes
                    // of ciphertext give 32 bytes, with the ciphertext starting at index 12.
                    var resultBytes = new byte[iv.Length + encryptedBytes.Length];
                    Array.Copy(iv, 0, resultBytes, 0, iv.Length);
                    Array.Copy(encryptedBytes, 0, resultBytes, iv.Length, encryptedBytes.Length);

                    taskCompletionSource.SetResult(resultBytes);
                }
                else if (mode == CipherMode.DecryptMode)
                {
                    // The input must start with an IV as long as the cipher's own; with 32 input
                    // bytes and a 12-byte IV, bytes 12 to 31 are decrypted.
                    var decryptedBytes = result.CryptoObject.Cipher.DoFinal(inputBytes, iv.Length, inputBytes.Length - iv.Length);

                    taskCompletionSource.SetResult(decryptedBytes);
                }
            }
            catch (Java.Security.KeyStoreException)
            {
                taskCompletionSource.SetException(new Data.Exceptions.BiometricItemNotFoundException("Could not store the biometric data."));
            }
            catch (Javax.Crypto.BadPaddingException)
            {
                // Padding, block-size and unsupported-operation failures all reach the caller as
                // the same cancellation exception type.
                taskCompletionSource.SetException(new Data.Exceptions.BiometricCancelledException("A problem occurred while using the biometric authentication to decrypt the user's settings."));
            }
            catch (Javax.Crypto.IllegalBlockSizeException)
            {
                taskCompletionSource.SetException(new Data.Exceptions.BiometricCancelledException("A problem occurred while using the biometric authentication to decrypt the user's settings."));
            }
            catch (NotSupportedException)
            {
                taskCompletionSource.SetException(new Data.Exceptions.BiometricCancelledException("A problem occurred while using the biometric authentication to decrypt the user's settings."));
            }
            catch (Exception ex)
            {
                // Only the message is kept, so the original exception type and stack trace do not
                // reach the caller.
                taskCompletionSource.SetException(new Exception(ex.Message));
            }
        }

        public override void OnAuthenticationHelp([Android.Runtime.GeneratedEnum] BiometricAcquiredStatus helpCode, Java.Lang.ICharSequence helpString)
        {
            // A help message is only a hint that the prompt shows; the prompt keeps listening, so
            // the task waits for the success or error that follows.
            base.OnAuthenticationHelp(helpCode, helpString);
        }

        public override void OnAuthenticationError([Android.Runtime.GeneratedEnum] BiometricErrorCode errorCode, Java.Lang.ICharSequence errString)
        {
            try
            {
                base.OnAuthenticationError(errorCode, errString);
                // Every error code, user cancellation included, ends the task with this same
                // exception.
                taskCompletionSource.SetException(new Data.Exceptions.BiometricCancelledException("Login cancelled."));
            }
            catch (Exception)
            {
                taskCompletionSource.SetException(new Data.Exceptions.BiometricCancelledException("Login cancelled."));
            }
        }
    }
}
