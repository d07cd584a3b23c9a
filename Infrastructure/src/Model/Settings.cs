namespace Infrastructure.Model
{
    /// <summary>
    /// Application wide settings such as the api url and updater details
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Kept by InternetConnectivity, whose CheckConnection tries this service.
        /// </summary>
        public static string SeldaNixApiUrl { get { return Utils.InternetConnectivity.ServiceUrl; } set { Utils.InternetConnectivity.ServiceUrl = value; } }
        public static string AllowUpdate { get; set; }
        public static string UpdaterUrl { get; set; }
        public static string UpdaterFileName { get; set; }
        public static string VersionInfo { get; set; }
        public static int OutlookVersion { get; set; }
        public static string InstallerTypeTracked { get; set; }
    }

}
