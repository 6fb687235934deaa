// Stands in for Android.Security.Keystore (Mono.Android) and the phone's AndroidKeyStore: the
// key-generation spec MobileHRDroid builds, and the phone's key table, kept in a file in the app-data
// folder so that a fingerprint enrolment survives a restart (and a fresh data folder, like a
// fresh install, has no keys).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Java.Security.Spec;
using Javax.Crypto;

namespace Android.Security.Keystore
{
    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string BlockModeCbc = "CBC";
        public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
    }

    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2
    }

    public class KeyPermanentlyInvalidatedException : Exception
    {
        /// <summary>
        /// Derives from System.Exception here, whereas Android's KeyPermanentlyInvalidatedException
        /// is an InvalidKeyException, so a catch of InvalidKeyException does not see this one.
        /// </summary>
        public KeyPermanentlyInvalidatedException(string message) : base(message)
        {
        }
    }

    public sealed class KeyGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        private KeyGenParameterSpec(Builder builder)
        {
            KeystoreAlias = builder.Alias;
            Purposes = builder.Purposes;
            BlockModes = builder.BlockModes;
            EncryptionPaddings = builder.EncryptionPaddings;
            IsUserAuthenticationRequired = builder.UserAuthenticationRequired;
        }

        public string KeystoreAlias { get; }
        public KeyStorePurpose Purposes { get; }
        public string[] BlockModes { get; }
        public string[] EncryptionPaddings { get; }
        public bool IsUserAuthenticationRequired { get; }

        public sealed class Builder : Java.Lang.Object
        {
            internal string Alias;
            internal KeyStorePurpose Purposes;
            internal string[] BlockModes = Array.Empty<string>();
            internal string[] EncryptionPaddings = Array.Empty<string>();
            internal bool UserAuthenticationRequired;

            public Builder(string keystoreAlias, KeyStorePurpose purposes)
            {
                // A null or empty alias is accepted here, whereas Android's builder throws for it.
                Alias = keystoreAlias;
                Purposes = purposes;
            }

            public Builder SetBlockModes(params string[] blockModes)
            {
                BlockModes = blockModes;
                return this;
            }

            public Builder SetEncryptionPaddings(params string[] paddings)
            {
                EncryptionPaddings = paddings;
                return this;
            }

            public Builder SetUserAuthenticationRequired(bool required)
            {
                UserAuthenticationRequired = required;
                return this;
            }

            public KeyGenParameterSpec Build() => new KeyGenParameterSpec(this);
        }
    }

    /// <summary>A key in the phone's key table; its material never leaves the keystore.</summary>
    internal sealed class AndroidKeyStoreSecretKey : Java.Lang.Object, ISecretKey
    {
        internal AndroidKeyStoreSecretKey(byte[] material, bool userAuthenticationRequired, bool invalidated)
        {
            Material = material;
            UserAuthenticationRequired = userAuthenticationRequired;
            Invalidated = invalidated;
        }

        internal byte[] Material { get; }
        internal bool UserAuthenticationRequired { get; }
        internal bool Invalidated { get; }

        public string Algorithm => KeyProperties.KeyAlgorithmAes;
        public string Format => null;
        public byte[] GetEncoded() => null;
    }

    /// <summary>The phone's AndroidKeyStore: alias → AES key, in the file "AndroidKeyStore" of the app-data folder.</summary>
    internal static class AndroidKeyStoreTable
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "AndroidKeyStore");

        private sealed class Entry
        {
            public byte[] Material;
            public bool UserAuthenticationRequired;
            public bool Invalidated;
        }

        internal static AndroidKeyStoreSecretKey Get(string alias)
        {
            lock (Gate)
            {
                return Read().TryGetValue(alias, out var e) ? new AndroidKeyStoreSecretKey(e.Material, e.UserAuthenticationRequired, e.Invalidated) : null;
            }
        }

        internal static AndroidKeyStoreSecretKey Generate(KeyGenParameterSpec spec)
        {
            lock (Gate)
            {
                var table = Read();
                var entry = new Entry { Material = RandomNumberGenerator.GetBytes(32), UserAuthenticationRequired = spec.IsUserAuthenticationRequired };
                table[spec.KeystoreAlias] = entry;
                Write(table);
                // A key is only marked invalidated when the table file already says so, and a new
                // key never is; Android invalidates keys that need user authentication once a new
                // fingerprint is enrolled.
                return new AndroidKeyStoreSecretKey(entry.Material, entry.UserAuthenticationRequired, false);
            }
        }

        internal static void Delete(string alias)
        {
            lock (Gate)
            {
                var table = Read();
                if (table.Remove(alias))
                    Write(table);
            }
        }

        private static Dictionary<string, Entry> Read()
        {
            var table = new Dictionary<string, Entry>();
            if (!File.Exists(FilePath))
                return table;
            using (var reader = new BinaryReader(File.OpenRead(FilePath)))
            {
                var count = reader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    var alias = reader.ReadString();
                    table[alias] = new Entry
                    {
                        Material = reader.ReadBytes(reader.ReadInt32()),
                        UserAuthenticationRequired = reader.ReadBoolean(),
                        Invalidated = reader.ReadBoolean()
                    };
                }
            }
            return table;
        }

        private static void Write(Dictionary<string, Entry> table)
        {
            using (var writer = new BinaryWriter(File.Create(FilePath)))
            {
                writer.Write(table.Count);
                foreach (var pair in table)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value.Material.Length);
                    writer.Write(pair.Value.Material);
                    writer.Write(pair.Value.UserAuthenticationRequired);
                    writer.Write(pair.Value.Invalidated);
                }
            }
        }
    }
}
