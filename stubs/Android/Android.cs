// Stand-in for the Android host (Mono.Android): only the types and members the app calls. No
// Android runs here; the app's assets and AndroidManifest.xml are read from the program's folder.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Process
    {
        /// <summary>
        /// What KillProcess does: ends this process, as Android does with the app's own. A test may
        /// replace it to see the call without ending the test run.
        /// </summary>
        public static Action<int> Encerrar = pid => Environment.Exit(0);

        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid) => Encerrar(pid);
    }
}

namespace Android.Content
{
    public class Context
    {
        internal static XElement Manifesto => XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        public string PackageName => (string)Manifesto.Attribute("package");
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public class PackageInfo
    {
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        /// <summary>
        /// The version is android:versionCode of the app's manifest, as Android reads it at install.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            XAttribute versao = Context.Manifesto.Attributes().First(a => a.Name.LocalName == "versionCode");
            return new PackageInfo { VersionCode = (int)versao };
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        /// <summary>
        /// The Android project's Assets folder is copied beside the program.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Content.Context
    {
        public Content.Res.AssetManager Assets { get; } = new Content.Res.AssetManager();

        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }
    }

    public class Application : Content.Context
    {
        public static Content.Context Context { get; } = new Content.Context();
    }
}
