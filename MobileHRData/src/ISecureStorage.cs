/*
 * Keyed byte storage set up from a PIN and salt, plus biometric enrolment and unlock.
 * CanEnrolBiometrics returns its refusal reason through an out parameter.
 */
using System.Threading.Tasks;

namespace MobileHR.Data
{
    public interface ISecureStorage
    {
        bool Exists();
        void InitializeSecureStorage(string pin, string salt);
        void Reset();

        void Store(string key, byte[] data);
        void Delete(string key);
        byte[] Retrieve(string key);

        bool CanEnrolBiometrics(out string reason);
        Task EnrolBiometrics(string pin, string salt);
        Task AttemptBiometricsAuthentication();

        void CancelDecryption();
    }
}
