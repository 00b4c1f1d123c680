// Stands in for the host program: its logging, settings and small helpers.
namespace Evvinor.Interface.Util
{
    public enum LogLevel
    {
        DEBUG,
        ERROR,
        FATAL
    }

    public interface ILogger
    {
        void Log(string message, LogLevel level = LogLevel.DEBUG);

        void Log(string message, int level);
    }

    /// <summary>
    /// Where the host keeps its files and which region it runs in.
    /// </summary>
    public interface IEnvironVar
    {
        string DefaultFolder { get; }

        string DefaultPodcastFolder { get; }

        string Region { get; }
    }
}

namespace Evvinor.Common.Util
{
    /// <summary>
    /// The host's static log, written to the trace listeners.
    /// </summary>
    public static class THNRLogger
    {
        public static void Log(string value, Evvinor.Interface.Util.LogLevel level = Evvinor.Interface.Util.LogLevel.DEBUG)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("[{0}] {1}", level, value));
        }
    }
}

namespace Evvinor.Common.Util
{
    public static class RegistryManager
    {
        /// <summary>
        /// The host's key under the current user, where it keeps its region.
        /// </summary>
        private const string HostKey = "Software\\Quavilor\\Evvinor2.0";

        /// <summary>
        /// The region that the host wrote when it started; this machine's before that.
        /// </summary>
        public static string GetRegionTwoLetter()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(HostKey))
            {
                string region = key == null ? null : key.GetValue("Region") as string;
                return region ?? System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
        }

        internal static void SetRegion(string region)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(HostKey))
            {
                key.SetValue("Region", region);
            }
        }
    }
}

namespace Evvinor.Util
{
    /// <summary>
    /// Settings that the host's dialogs share between plug-ins, kept between runs in the user's
    /// settings.
    /// </summary>
    public static class CommonSettings
    {
        public static bool DoNotAskLater
        {
            get { return Store.Default.DoNotAskLater; }
            set
            {
                Store.Default.DoNotAskLater = value;
                Store.Default.Save();
            }
        }

        private sealed class Store : System.Configuration.ApplicationSettingsBase
        {
            public static readonly Store Default = (Store)Synchronized(new Store());

            [System.Configuration.UserScopedSetting]
            [System.Configuration.DefaultSettingValue("False")]
            public bool DoNotAskLater
            {
                get { return (bool)this["DoNotAskLater"]; }
                set { this["DoNotAskLater"] = value; }
            }
        }
    }
}
