// Stands in for Android.Content and Android.Content.PM (Mono.Android): Context with the system
// services, package manager, assets, main executor, app folders and activity start that MobileHRDroid uses;
// intents; dialog listeners; the content-provider attribute; permissions. The phone has a
// fingerprint sensor, and the app's permissions are granted.
using System;
using System.IO;
using AndroidHost;
using Java.Util.Concurrent;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string PrintService = "print";

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => PhoneSystem.Package.Name;

        public virtual PM.PackageManager PackageManager => PhoneSystem.PackageManager;

        /// <summary>The files the app ships in its Assets folder.</summary>
        public virtual Res.AssetManager Assets => PhoneSystem.Assets;

        /// <summary>Runs callbacks on the UI thread.</summary>
        public virtual IExecutor MainExecutor => UiThread.Executor;

        /// <summary>The app's cache folder, inside its data folder.</summary>
        public virtual Java.IO.File CacheDir
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "cache");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public virtual Java.Lang.Object GetSystemService(string name) => PhoneSystem.GetService(name);

        public Java.Lang.Object GetSystemService(Java.Lang.Class serviceClass) => PhoneSystem.GetService(serviceClass.Type);

        /// <summary>The phone opens a viewer for the intent; the log shows what was opened.</summary>
        public virtual void StartActivity(Intent intent)
        {
            PhoneLog.Write("opened " + intent.Data + " (" + intent.Type + ") with " + intent.Action);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearWhenTaskReset = 0x80000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }

    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    /// <summary>Declares a content provider in the app's manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities)
        {
            Authorities = authorities;
        }

        public string[] Authorities { get; }
        public bool Exported { get; set; }
        public bool GrantUriPermissions { get; set; }
    }

    public abstract class ContentProvider : Java.Lang.Object
    {
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        private readonly string folder;

        internal AssetManager(string folder)
        {
            this.folder = folder;
        }

        /// <summary>Opens an asset; a missing one throws FileNotFoundException, as on a phone.</summary>
        public Stream Open(string fileName)
        {
            var path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
                throw new FileNotFoundException(fileName, fileName);
            return File.OpenRead(path);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum PackageInfoFlags
    {
        Activities = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo()
        {
        }

        public string VersionName { get; internal set; }
    }

    public abstract class PackageManager : Java.Lang.Object
    {
        public const string FeatureFingerprint = "android.hardware.fingerprint";

        public abstract bool HasSystemFeature(string name);

        /// <summary>The installed package, as its manifest declares it.</summary>
        public abstract PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags);
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string UseBiometric = "android.permission.USE_BIOMETRIC";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
        }
    }
}
