using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Utils
{
    /// <summary>
    /// Checks whether the network and the SeldaNix service can be reached.
    /// </summary>
    public static class InternetConnectivity
    {
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        private const int TIMEOUT = 5000;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

        /// <summary>
        /// The service address that CheckConnection tries; set with the add-in's SeldaNix API url.
        /// </summary>
        public static string ServiceUrl { get; set; }

        /// <summary>
        /// This method checks whether the SeldaNix service answers. Any HTTP answer, an error
        /// status included, counts as reachable.
        /// </summary>
        /// <returns>True if the service could be reached</returns>
        public static bool CheckConnection()
        {
            if (string.IsNullOrEmpty(ServiceUrl))
            {
                return false;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServiceUrl);
                request.Method = "HEAD";
                request.Timeout = TIMEOUT;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    webEx.Response.Close();
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This method checks whether any network connection is up.
        /// </summary>
        /// <returns>True if a network is available</returns>
        public static bool IsInternetAvailable()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This method ends the browser session of the embedded web browser, so its session
        /// cookies are dropped and the next sign-in starts afresh.
        /// </summary>
        public static void ClearSessionCache()
        {
            try
            {
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
            }
            catch (Exception)
            {
                // wininet is only there on Windows.
            }
        }
    }
}
