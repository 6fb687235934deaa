/*
 * Supplies Android facts to shared code through IEnvironment, registered with the Xamarin.Forms
 * DependencyService by the assembly attribute.
 */
using System;
using Android.OS;
using MobileHR.Data;
using Xamarin.Essentials;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(MobileHR.Droid.EnvironmentService))]
namespace MobileHR.Droid
{
    /// <summary>
    /// The version comes from the package's version name. API level 29 and up has the biometric
    /// prompt and a system dark theme.
    /// </summary>
    public class EnvironmentService : IEnvironment
    {
        /// <summary>
        /// Queried from the package manager on every access; flag 0 asks for no extra package
        /// details.
        /// </summary>
        private static string VersionName => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;

        public string GetVersionString()
        {
            return VersionName;
        }

        public string GetVersionNumber()
        {
            // Gives the same version name as GetVersionString; no separate build number is read.
            return VersionName;
        }

        public bool ShouldUseBiometricAuthentication()
        {
            return Build.VERSION.SdkInt >= BuildVersionCodes.Q;
        }

        public bool CanOpenUrl(string url)
        {
            // Only checks that the text parses as an absolute URI; whether any app can open it is
            // not checked.
            return Uri.TryCreate(url, UriKind.Absolute, out _);
        }

        public string BiometricAuthType()
        {
            return "Fingerprint";
        }

        public bool HasOperatingSystemTheme()
        {
            return Build.VERSION.SdkInt >= BuildVersionCodes.Q;
        }

        public Theme GetOperatingSystemTheme()
        {
            // Any theme other than Dark maps to Light.
            return AppInfo.RequestedTheme == AppTheme.Dark ? Theme.Dark : Theme.Light;
        }
    }
}
