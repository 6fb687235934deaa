// Stands in for Mono.Android's Javax.Crypto binding: Cipher does real AES/CBC/PKCS7 (a fresh
// random IV when encrypting, the given IV when decrypting, read back through GetIV), and
// KeyGenerator makes keys in the phone's AndroidKeyStore. A key that needs user authentication
// works only in a cipher the fingerprint sensor has unlocked, as on a phone.
using System;
using System.Security.Cryptography;
using Android.Security.Keystore;
using Java.Security;
using Java.Security.Spec;

namespace Javax.Crypto
{
    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2
    }

    public interface ISecretKey : IKey
    {
    }

    public class BadPaddingException : Exception
    {
        public BadPaddingException(string message) : base(message)
        {
        }
    }

    public class IllegalBlockSizeException : Exception
    {
        public IllegalBlockSizeException(string message) : base(message)
        {
        }
    }

    public class Cipher : Java.Lang.Object
    {
        private const int BlockSize = 16;
        private CipherMode mode;
        private byte[] keyMaterial;
        private byte[] iv;
        private bool userAuthenticationRequired;

        private Cipher()
        {
        }

        /// <summary>Set by the fingerprint sensor when it unlocks this cipher's CryptoObject.</summary>
        internal bool Authorized { get; set; }

        public static Cipher GetInstance(string transformation)
        {
            var parts = (transformation ?? string.Empty).Split('/');
            if (parts.Length != 3 || !string.Equals(parts[0], KeyProperties.KeyAlgorithmAes, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(parts[1], KeyProperties.BlockModeCbc, StringComparison.OrdinalIgnoreCase)
                || !(string.Equals(parts[2], KeyProperties.EncryptionPaddingPkcs7, StringComparison.OrdinalIgnoreCase) || string.Equals(parts[2], "PKCS5Padding", StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("No provider found for " + transformation);
            return new Cipher();
        }

        public void Init(CipherMode opmode, IKey key)
        {
            Init(opmode, key, null);
        }

        public void Init(CipherMode opmode, IKey key, IAlgorithmParameterSpec @params)
        {
            if (key is AndroidKeyStoreSecretKey storeKey)
            {
                if (storeKey.Invalidated)
                    throw new KeyPermanentlyInvalidatedException("Key permanently invalidated");
                keyMaterial = storeKey.Material;
                userAuthenticationRequired = storeKey.UserAuthenticationRequired;
            }
            else
            {
                keyMaterial = key?.GetEncoded() ?? throw new ArgumentException("Unsupported key");
                userAuthenticationRequired = false;
            }

            var spec = @params as Spec.IvParameterSpec;
            if (opmode == CipherMode.DecryptMode)
            {
                // Android reports a missing or refused IV with InvalidAlgorithmParameterException,
                // but this stub throws ArgumentException.
                iv = spec?.IV ?? throw new ArgumentException("IV required when decrypting. Use IvParameterSpec to provide it.");
            }
            else
            {
                // The keystore makes its own IV; a caller's IV is refused, as Android does.
                if (spec != null && key is AndroidKeyStoreSecretKey)
                    throw new ArgumentException("Caller-provided IV not permitted");
                iv = spec?.IV ?? RandomNumberGenerator.GetBytes(BlockSize);
            }
            mode = opmode;
            Authorized = false;
        }

        public byte[] GetIV() => (byte[])iv?.Clone();

        public byte[] DoFinal(byte[] input) => DoFinal(input, 0, input.Length);

        public byte[] DoFinal(byte[] input, int inputOffset, int inputLen)
        {
            if (keyMaterial == null)
                throw new InvalidOperationException("Cipher not initialized");
            if (inputOffset < 0 || inputLen < 0 || inputOffset + inputLen > input.Length)
                throw new ArgumentException("Bad arguments");
            if (userAuthenticationRequired && !Authorized)
                throw new IllegalBlockSizeException("Key user not authenticated");
            // Without a validity period each authentication allows one operation.
            Authorized = false;

            using (var aes = Aes.Create())
            {
                aes.Key = keyMaterial;
                var data = input.AsSpan(inputOffset, inputLen);
                if (mode == CipherMode.EncryptMode)
                    return aes.EncryptCbc(data, iv, PaddingMode.PKCS7);

                if (inputLen % BlockSize != 0)
                    throw new IllegalBlockSizeException("error:1e00007b:Cipher functions:OPENSSL_internal:WRONG_FINAL_BLOCK_LENGTH");
                try
                {
                    return aes.DecryptCbc(data, iv, PaddingMode.PKCS7);
                }
                catch (CryptographicException)
                {
                    throw new BadPaddingException("error:1e000065:Cipher functions:OPENSSL_internal:BAD_DECRYPT");
                }
            }
        }
    }

    public class KeyGenerator : Java.Lang.Object
    {
        private KeyGenParameterSpec spec;

        private KeyGenerator()
        {
        }

        public static KeyGenerator GetInstance(string algorithm, string provider)
        {
            if (!string.Equals(algorithm, KeyProperties.KeyAlgorithmAes, StringComparison.OrdinalIgnoreCase) || provider != "AndroidKeyStore")
                throw new ArgumentException(algorithm + " KeyGenerator not available from " + provider);
            return new KeyGenerator();
        }

        public void Init(IAlgorithmParameterSpec @params)
        {
            spec = @params as KeyGenParameterSpec ?? throw new ArgumentException("Unsupported params");
        }

        /// <summary>Makes a new AES key under the spec's alias in the phone's key table.</summary>
        public ISecretKey GenerateKey()
        {
            if (spec == null)
                throw new InvalidOperationException("Not initialized");
            return AndroidKeyStoreTable.Generate(spec);
        }
    }

}

namespace Javax.Crypto.Spec
{
    public class IvParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        /// <summary>
        /// Java's IvParameterSpec has a public getIV() and a one-argument constructor, but this
        /// stub keeps the IV internal and has only the three-argument constructor.
        /// </summary>
        internal byte[] IV { get; }

        public IvParameterSpec(byte[] iv, int offset, int len)
        {
            if (iv == null || offset < 0 || len < 0 || iv.Length - offset < len)
                throw new ArgumentException("IV buffer too short for given offset/length combination");
            IV = iv.AsSpan(offset, len).ToArray();
        }
    }
}
