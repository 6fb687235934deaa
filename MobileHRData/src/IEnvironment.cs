/*
 * Platform queries for the app version, biometric preference and type, URL launch support and the
 * operating-system theme.
 */
namespace MobileHR.Data
{
    public interface IEnvironment
    {
        string GetVersionString();
        string GetVersionNumber();
        bool ShouldUseBiometricAuthentication();
        bool CanOpenUrl(string url);

        string BiometricAuthType();
        bool HasOperatingSystemTheme();
        Theme GetOperatingSystemTheme();
    }
}
