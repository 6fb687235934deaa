/*
 * Keeps credentials and other values in a platform secure store, reached through an ISecureStorage
 * that DependencyService supplies. Each value is serialized to JSON with Json.NET, encoded as
 * UTF-8 bytes and stored under a string key. Reading reverses those steps, and a missing entry
 * comes back as null or default. The OAuth token uses the same path under one fixed key. PIN
 * setup, biometric enrolment and authentication, reset and cancellation are handed straight to the
 * store.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MobileHR.Data
{
    public class CredentialManager
    {
        /// <summary>
        /// StoreOAuthToken and RetreiveOAuthToken share this key, so a token written by one is read
        /// by the other, and StoreItem with this key would overwrite it.
        /// </summary>
        const string oauthTokenKey = "OAuthToken";

        #region constructors
        public CredentialManager()
        {
            // NewInstance asks DependencyService for a fresh implementation for each manager, so
            // each CredentialManager holds its own store object.
            secureStorage = DependencyService.Get<ISecureStorage>(DependencyFetchTarget.NewInstance);
        }

        ISecureStorage secureStorage { get; set; }
        #endregion

        #region public methods
        public bool CanEnrolBiometrics(out string reason)
        {
            return secureStorage.CanEnrolBiometrics(out reason);
        }

        public Task EnrolBiometrics(string pin, string salt)
        {
            return secureStorage.EnrolBiometrics(pin, salt);
        }

        public Task AttemptBiometricAuthentication()
        {
            return secureStorage.AttemptBiometricsAuthentication();
        }

        public bool HasCredentials()
        {
            return secureStorage.Exists();
        }

        public void InitializeSecureStorage(string pin, string salt)
        {
            secureStorage.InitializeSecureStorage(pin, salt);
        }

        /// <summary>
        /// Clear all credentials from secure storage
        /// This will sign out of clear the hash, pin, and system token
        /// </summary>
        public void ClearSecureStorage()
        {
            secureStorage.Reset();
        }

        public OAuthToken RetreiveOAuthToken()
        {
            var bytes = secureStorage.Retrieve(oauthTokenKey);

            // A null byte array means nothing is stored under the key, and the caller gets null
            // instead of a deserialization error.
            if (bytes == null)
            {
                return null;
            }
            else
            {
                var data = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                return JsonConvert.DeserializeObject<OAuthToken>(data);
            }
        }

        public void StoreOAuthToken(OAuthToken token)
        {
            // Serialize our concrete class into a JSON String
            var data = JsonConvert.SerializeObject(token);

            secureStorage.Store(oauthTokenKey, Encoding.UTF8.GetBytes(data));
        }

        public void CancelDecryption()
        {
            secureStorage.CancelDecryption();
        }
        #endregion

        #region storage methods

        /// <summary>
        /// The item is written as UTF-8 JSON, so RetrieveItem must be called with a type that the
        /// same JSON can deserialize into.
        /// </summary>
        public void StoreItem<T>(string key, T item)
        {
            // Serialize our concrete class into a JSON String
            var data = JsonConvert.SerializeObject(item);

            secureStorage.Store(key, Encoding.UTF8.GetBytes(data));
        }

        public T RetrieveItem<T>(string key)
        {
            var bytes = secureStorage.Retrieve(key);

            if (bytes == null)
            {
                // For a value type T, a missing entry cannot be told apart from a stored default
                // value such as 0 or false.
                return default(T);
            }
            else
            {
                var data = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                return JsonConvert.DeserializeObject<T>(data);
            }
        }

        public void Clear(string key)
        {
            // This passes null to Store under the key, unlike Delete, which calls the store's own
            // Delete.
            secureStorage.Store(key, null);
        }

        public void Delete(string key)
        {
            secureStorage.Delete(key);
        }
        #endregion
    }
}
