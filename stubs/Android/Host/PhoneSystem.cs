// Part of the phone stand-in (no real counterpart in the app): what Android's system server
// knows about this phone and the installed app. The package is the app's assembly; its name,
// version and permissions come from the AndroidManifest.xml it carries as a resource, and its
// content-provider authorities from that manifest and the [ContentProvider] attributes (which
// Xamarin writes into the manifest). The phone has a fingerprint sensor; permissions are granted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Biometrics;
using Android.Print;

namespace AndroidHost
{
    internal static class PhoneSystem
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly HashSet<string> Features = new HashSet<string> { PackageManager.FeatureFingerprint };
        private static InstalledPackage package;

        internal static InstalledPackage Package => package ??= Describe(Assembly.GetEntryAssembly());

        internal static PackageManager PackageManager { get; } = new PhonePackageManager();

        /// <summary>The app's Assets folder, beside its assembly.</summary>
        internal static Android.Content.Res.AssetManager Assets => new Android.Content.Res.AssetManager(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Package.Assembly?.Location ?? AppContext.BaseDirectory), "Assets"));

        private static readonly PrintManager Print = new PrintManager();
        private static readonly BiometricManager Biometric = new BiometricManager();
        private static readonly KeyguardManager Keyguard = new KeyguardManager();

        internal static void Install(Assembly app)
        {
            package = Describe(app);
        }

        /// <summary>
        /// Every permission reads as granted; Android returns Denied for a permission the app has
        /// not been given, so the app's denial paths never run here.
        /// </summary>
        internal static Permission CheckPermission(string permission) => Permission.Granted;

        internal static Java.Lang.Object GetService(string name)
        {
            switch (name)
            {
                case Context.PrintService: return Print;
                case "biometric": return Biometric;
                case "keyguard": return Keyguard;
                default: return null;
            }
        }

        internal static Java.Lang.Object GetService(Type type)
        {
            return new Java.Lang.Object[] { Print, Biometric, Keyguard }.FirstOrDefault(type.IsInstanceOfType);
        }

        internal sealed class InstalledPackage
        {
            public Assembly Assembly;
            public string Name;
            public string VersionName;
            public string[] ProviderAuthorities = Array.Empty<string>();
        }

        private static InstalledPackage Describe(Assembly app)
        {
            var info = new InstalledPackage { Assembly = app, Name = (app?.GetName().Name ?? "app").ToLowerInvariant(), VersionName = "1.0" };
            if (app == null)
                return info;
            var authorities = new List<string>();
            var resource = app.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("AndroidManifest.xml", StringComparison.OrdinalIgnoreCase));
            if (resource != null)
            {
                using (var stream = app.GetManifestResourceStream(resource))
                {
                    var manifest = XDocument.Load(stream).Root;
                    info.Name = (string)manifest.Attribute("package") ?? info.Name;
                    info.VersionName = (string)manifest.Attribute(AndroidNs + "versionName") ?? info.VersionName;
                    authorities.AddRange(manifest.Descendants("provider").SelectMany(p => ((string)p.Attribute(AndroidNs + "authorities") ?? string.Empty).Split(';')));
                }
            }
            Type[] types;
            try
            {
                types = app.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            authorities.AddRange(types.SelectMany(t => t.GetCustomAttributes<ContentProviderAttribute>(false)).SelectMany(a => a.Authorities));
            info.ProviderAuthorities = authorities.Where(a => a.Length > 0).Distinct().ToArray();
            return info;
        }

        private sealed class PhonePackageManager : PackageManager
        {
            /// <summary>
            /// Only the fingerprint sensor is reported, so every other feature query gives false,
            /// even for features a real phone has.
            /// </summary>
            public override bool HasSystemFeature(string name) => Features.Contains(name);

            public override PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
            {
                // Android's PackageManager throws PackageManager.NameNotFoundException for a
                // package that is not installed; this stub throws ArgumentException.
                if (packageName != Package.Name)
                    throw new ArgumentException(packageName + " is not installed");
                // Only VersionName is filled in; the other PackageInfo fields keep their defaults.
                return new PackageInfo { VersionName = Package.VersionName };
            }
        }
    }
}
