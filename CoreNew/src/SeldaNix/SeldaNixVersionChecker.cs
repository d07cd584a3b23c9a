#region namespace
using System;
using System.IO;
using System.Net;
using Infrastructure;
using Infrastructure.Model;
using CoreNew.SeldaNix.SecurePerimeterModel;
using Security.SeldaNix.OAuth;
using Utils;
#endregion

namespace CoreNew.SeldaNix
{
    /// <summary>
    /// Version checker for SeldaNix: reads the add-in's version file from the updater location,
    /// downloads update files and reads the signed-in user's update feature from the service.
    /// </summary>
    public class SeldaNixVersionChecker : IVersionCheckerService
    {
        #region Private
        /// <summary>
        /// Logger object.
        /// </summary>
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// Rest client for the SeldaNix server
        /// </summary>
        private IServerHandler _serverHandler;
        #endregion

        #region Constructor
        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="serverHandler"></param>
        public SeldaNixVersionChecker(IServerHandler serverHandler)
        {
            _serverHandler = serverHandler;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Downloads the version file into the given folder and reads it. Returns null when the
        /// file cannot be had or read.
        /// </summary>
        public VersionInfo GetOutLookAddinVersionRequired(string downloadsURL, string versionFile, string resourceDownloadFolder)
        {
            VersionInfo versionInfo = null;
            try
            {
                string manifest = GetManifest(downloadsURL, versionFile, resourceDownloadFolder);
                versionInfo = Utility.Deserialize<VersionInfo>(manifest);
                if (versionInfo == null)
                {
                    Logger.Info(Resources.LogVersionInfoOnFailure + " " + manifest);
                }
            }
            catch (Exception e)
            {
                Logger.Error(Resources.LogExcGetVersionInfo, e);
            }
            return versionInfo;
        }

        /// <summary>
        /// Downloads one file, given relative to URL or as a full address, into targetFolder under
        /// its own name. Returns whether it was downloaded.
        /// </summary>
        public bool DownloadFromWeb(string URL, string file, string targetFolder)
        {
            try
            {
                Logger.Info(string.Format(Resources.DownloadFromWebDetails, URL, file, targetFolder));
                string address = Uri.IsWellFormedUriString(file, UriKind.Absolute) ? file : URL.TrimEnd('/') + "/" + file.TrimStart('/');
                Directory.CreateDirectory(targetFolder);
                using (WebClient client = new WebClient())
                {
                    client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    client.DownloadFile(address, Path.Combine(targetFolder, Path.GetFileName(file)));
                }
                Logger.Info(Resources.LogFileDownloaded);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(Resources.LogExcDownloadFileFromWeb, e);
                return false;
            }
        }

        /// <summary>
        /// Reads the update feature of the signed-in user with the saved token. Returns null when
        /// it cannot be read.
        /// </summary>
        public FeatureInfo GetFeatureInfoForCurrentUser()
        {
            try
            {
                var token = Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token);
                return _serverHandler.Get<FeatureInfo>(string.Format(Resources.SeldaNixFeatureApi, token.Scope.User, Resources.SeldaNixFeatureName, token.AccessToken));
            }
            catch (Exception e)
            {
                Logger.Error(Resources.LogExcGetDefaultFeature, e);
                return null;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads the version file from the updater location. When it cannot be downloaded there,
        /// the service's default manifest is read in its place.
        /// </summary>
        private string GetManifest(string downloadsURL, string versionFile, string resourceDownloadFolder)
        {
            try
            {
                if (!DownloadFromWeb(downloadsURL, versionFile, resourceDownloadFolder))
                {
                    versionFile = Resources.SeldaNixDefaultVersionCheckerApi;
                    if (!DownloadFromWeb(Settings.SeldaNixApiUrl, versionFile, resourceDownloadFolder))
                    {
                        return null;
                    }
                    Logger.Info(Resources.LogDefaultMenifestDownloaded);
                }
                return File.ReadAllText(Path.Combine(resourceDownloadFolder, Path.GetFileName(versionFile)));
            }
            catch (Exception e)
            {
                Logger.Error(Resources.LogExcGetManifest, e);
                throw;
            }
        }
        #endregion
    }
}
