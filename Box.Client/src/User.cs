/*
 * Keeps the client's settings through ApplicationSettingsBase. Each property reads and writes the
 * value of the same name through the indexer. Its attributes give the scope and a default text,
 * which is converted to the property's type. One synchronized instance, Default, is shared by the
 * whole process, so a value set in one place is seen everywhere.
 */
using System.Configuration;

namespace Box.Client
{
    /// <summary>
    /// The client's settings: user-scoped ones are kept between starts by Save(), DownloadUrl comes
    /// from Box.Client.exe.config.
    /// </summary>
    sealed class User : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a wrapper whose access is serialized across threads; the cast is
        /// needed because it is typed as SettingsBase.
        /// </summary>
        private static User default_ = (User)Synchronized(new User());

        public static User Default
        {
            get { return default_; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CheckoutPath
        {
            get { return (string)this["CheckoutPath"]; }
            set { this["CheckoutPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Token
        {
            get { return (string)this["Token"]; }
            set { this["Token"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public decimal MinThreads
        {
            get { return (decimal)this["MinThreads"]; }
            set { this["MinThreads"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public decimal MaxThreads
        {
            get { return (decimal)this["MaxThreads"]; }
            set { this["MaxThreads"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public decimal RetriesCount
        {
            get { return (decimal)this["RetriesCount"]; }
            set { this["RetriesCount"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExcludeHiveFiles
        {
            get { return (bool)this["ExcludeHiveFiles"]; }
            set { this["ExcludeHiveFiles"] = value; }
        }

        /// <summary>
        /// Download address: {0} is the token, {1} the file id.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://www.box.net/api/1.0/download/{0}/{1}")]
        public string DownloadUrl
        {
            get { return (string)this["DownloadUrl"]; }
        }
    }
}
