// Stands in for Mono.Android's Java.Security binding. KeyStore does the real work MobileHRDroid relies on:
// the default ("BKS") store keeps its entries in the stream it is stored to, encrypted and
// authenticated with keys derived from the store password, so Load with a wrong password throws
// (that refusal is how a wrong PIN is turned away). "AndroidKeyStore" is a view of the phone's
// key table (Android.Security.Keystore.AndroidKeyStoreTable).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Android.Security.Keystore;
using Javax.Crypto;

namespace Java.Security
{
    public interface IKey
    {
        string Algorithm { get; }
        string Format { get; }
        byte[] GetEncoded();
    }

    public class KeyStoreException : Exception
    {
        public KeyStoreException(string message) : base(message)
        {
        }
    }

    public class KeyStore : Java.Lang.Object
    {
        private const string AndroidKeyStoreType = "AndroidKeyStore";
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("BKS1");
        private const int SaltLength = 16;
        private const int IvLength = 16;
        private const int MacLength = 32;
        private const int Iterations = 1000;

        private readonly string type;
        private Dictionary<string, SecretKeyEntry> entries;

        private KeyStore(string type)
        {
            this.type = type;
        }

        public static string DefaultType => "BKS";

        public static KeyStore GetInstance(string type)
        {
            if (type == AndroidKeyStoreType)
                return new KeyStore(AndroidKeyStoreType);
            if (string.Equals(type, DefaultType, StringComparison.OrdinalIgnoreCase))
                return new KeyStore(DefaultType);
            throw new KeyStoreException(type + " not found");
        }

        private bool IsAndroidKeyStore => type == AndroidKeyStoreType;

        /// <summary>Loads the phone's key table (AndroidKeyStore), or starts an empty store.</summary>
        public void Load(ILoadStoreParameter param)
        {
            if (!IsAndroidKeyStore)
            {
                Load(null, null);
                return;
            }
            entries = new Dictionary<string, SecretKeyEntry>();
        }

        /// <summary>
        /// Reads what Store wrote. The MAC over the stored bytes is checked with a key derived from
        /// the password before anything is read, so a wrong password (or a damaged file) throws
        /// and leaves the store unloaded.
        /// </summary>
        public void Load(Stream stream, char[] password)
        {
            if (IsAndroidKeyStore)
            {
                entries = new Dictionary<string, SecretKeyEntry>();
                return;
            }
            if (stream == null)
            {
                entries = new Dictionary<string, SecretKeyEntry>();
                return;
            }

            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            var data = buffer.ToArray();
            var headerLength = Magic.Length + SaltLength + IvLength;
            if (data.Length < headerLength + MacLength || !data.AsSpan(0, Magic.Length).SequenceEqual(Magic))
                throw new IOException("Wrong version of key store.");

            var salt = data.AsSpan(Magic.Length, SaltLength).ToArray();
            var iv = data.AsSpan(Magic.Length + SaltLength, IvLength).ToArray();
            var body = data.AsSpan(headerLength, data.Length - headerLength - MacLength).ToArray();
            var mac = data.AsSpan(data.Length - MacLength).ToArray();

            DeriveKeys(password, salt, out var encryptionKey, out var macKey);
            var expected = HMACSHA256.HashData(macKey, data.AsSpan(0, data.Length - MacLength));
            if (!CryptographicOperations.FixedTimeEquals(expected, mac))
                throw new IOException("KeyStore integrity check failed.");

            byte[] plain;
            using (var aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                plain = aes.DecryptCbc(body, iv, PaddingMode.PKCS7);
            }

            var loaded = new Dictionary<string, SecretKeyEntry>();
            using (var reader = new BinaryReader(new MemoryStream(plain), Encoding.UTF8))
            {
                var count = reader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    var alias = reader.ReadString();
                    var algorithm = reader.ReadString();
                    var format = reader.ReadString();
                    var encoded = reader.ReadBytes(reader.ReadInt32());
                    loaded[alias] = new SecretKeyEntry(new StoredSecretKey(algorithm, format, encoded));
                }
            }
            entries = loaded;
        }

        /// <summary>
        /// Writes every entry (the bytes its key's GetEncoded gives), AES-encrypted and followed by
        /// an HMAC, both keyed from the password with PBKDF2.
        /// </summary>
        public void Store(Stream stream, char[] password)
        {
            CheckLoaded();
            // Android refuses to store AndroidKeyStore to a stream with
            // UnsupportedOperationException, but this stub throws KeyStoreException.
            if (IsAndroidKeyStore)
                throw new KeyStoreException("AndroidKeyStore cannot be stored to a stream");

            // The bytes written use this stub's own layout (a magic tag, salt, IV, AES body, then
            // HMAC-SHA256), not Bouncy Castle's BKS format, so a real BKS file does not load here
            // and this file does not load in Bouncy Castle.
            var plain = new MemoryStream();
            using (var writer = new BinaryWriter(plain, Encoding.UTF8, true))
            {
                writer.Write(entries.Count);
                foreach (var pair in entries)
                {
                    var key = pair.Value.SecretKey;
                    var encoded = key.GetEncoded();
                    if (encoded == null)
                        throw new KeyStoreException("Key " + pair.Key + " has no encoded form");
                    writer.Write(pair.Key);
                    writer.Write(key.Algorithm ?? string.Empty);
                    writer.Write(key.Format ?? string.Empty);
                    writer.Write(encoded.Length);
                    writer.Write(encoded);
                }
            }

            var salt = RandomNumberGenerator.GetBytes(SaltLength);
            var iv = RandomNumberGenerator.GetBytes(IvLength);
            DeriveKeys(password, salt, out var encryptionKey, out var macKey);
            byte[] body;
            using (var aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                body = aes.EncryptCbc(plain.ToArray(), iv, PaddingMode.PKCS7);
            }

            var output = new MemoryStream();
            output.Write(Magic);
            output.Write(salt);
            output.Write(iv);
            output.Write(body);
            var mac = HMACSHA256.HashData(macKey, output.ToArray());
            output.Write(mac);
            output.Position = 0;
            output.CopyTo(stream);
            stream.Flush();
        }

        private static void DeriveKeys(char[] password, byte[] salt, out byte[] encryptionKey, out byte[] macKey)
        {
            var secret = Encoding.UTF8.GetBytes(password ?? Array.Empty<char>());
            var keys = Rfc2898DeriveBytes.Pbkdf2(secret, salt, Iterations, HashAlgorithmName.SHA256, 64);
            encryptionKey = keys.AsSpan(0, 32).ToArray();
            macKey = keys.AsSpan(32, 32).ToArray();
        }

        public void SetEntry(string alias, IEntry entry, IProtectionParameter protParam)
        {
            CheckLoaded();
            // Android lets SetEntry import a SecretKeyEntry into AndroidKeyStore when it is given
            // a KeyProtection parameter, but this stub always throws.
            if (IsAndroidKeyStore)
                throw new KeyStoreException("Entries of AndroidKeyStore are made by its KeyGenerator");
            if (!(entry is SecretKeyEntry secretKeyEntry))
                throw new KeyStoreException("Unsupported entry type");
            // protParam is ignored here, and GetKey ignores its password too, whereas the Java
            // KeyStore API uses an entry's password to protect the key and refuses a wrong one.
            entries[alias] = secretKeyEntry;
        }

        public IEntry GetEntry(string alias, IProtectionParameter protParam)
        {
            CheckLoaded();
            if (IsAndroidKeyStore)
            {
                var key = AndroidKeyStoreTable.Get(alias);
                return key == null ? null : new SecretKeyEntry(key);
            }
            return entries.TryGetValue(alias, out var entry) ? entry : null;
        }

        public bool ContainsAlias(string alias)
        {
            CheckLoaded();
            return IsAndroidKeyStore ? AndroidKeyStoreTable.Get(alias) != null : entries.ContainsKey(alias);
        }

        /// <summary>Deleting an alias that is not there does nothing.</summary>
        public void DeleteEntry(string alias)
        {
            CheckLoaded();
            if (IsAndroidKeyStore)
                AndroidKeyStoreTable.Delete(alias);
            else
                entries.Remove(alias);
        }

        public bool IsKeyEntry(string alias) => ContainsAlias(alias);

        public IKey GetKey(string alias, char[] password)
        {
            return (GetEntry(alias, null) as SecretKeyEntry)?.SecretKey;
        }

        private void CheckLoaded()
        {
            if (entries == null)
                throw new KeyStoreException("Uninitialized keystore");
        }

        public interface ILoadStoreParameter
        {
        }

        public interface IEntry
        {
        }

        public interface IProtectionParameter
        {
        }

        public class PasswordProtection : Java.Lang.Object, IProtectionParameter
        {
            private readonly char[] password;

            public PasswordProtection(char[] password)
            {
                this.password = password;
            }

            public char[] GetPassword() => password;
        }

        public sealed class SecretKeyEntry : Java.Lang.Object, IEntry
        {
            public SecretKeyEntry(ISecretKey secretKey)
            {
                SecretKey = secretKey;
            }

            public ISecretKey SecretKey { get; }
        }

        private sealed class StoredSecretKey : Java.Lang.Object, ISecretKey
        {
            private readonly byte[] encoded;

            public StoredSecretKey(string algorithm, string format, byte[] encoded)
            {
                Algorithm = algorithm;
                Format = format;
                this.encoded = encoded;
            }

            public string Algorithm { get; }
            public string Format { get; }
            public byte[] GetEncoded() => encoded;
        }
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec
    {
    }
}
