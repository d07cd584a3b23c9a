/*
 * Opens a meeting URL by passing it straight to Process.Start, without waiting on whatever process
 * starts. Returns true once the start call returns, and logs the exception and returns false when
 * it throws.
 */
using System;
using System.Diagnostics;

namespace CoreNew.SeldaNix
{
    public class SeldaNixBrowserLaunch : IBrowser
    {
        static Infrastructure.ICustomLogger Logger = Infrastructure.NLogLogger.CreateLoggerInstance();
        /// <summary>
        /// launch the meeting through browser
        /// </summary>
        /// <param name="url">url</param>
        /// <returns></returns>
        public bool BrowserLaunch(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(Resources.LogExcLaunchByBrowser, ex);
                return false;
            }
        }
    }
}
