/*
 * Contract for reading required add-in version info, downloading a file to a folder, and getting
 * the current user's feature info.
 */
using CoreNew.SeldaNix.SecurePerimeterModel;

namespace CoreNew
{
    public interface IVersionCheckerService
    {
        VersionInfo GetOutLookAddinVersionRequired(string downloadsURL, string versionFile, string resourceDownloadFolder);
        bool DownloadFromWeb(string URL, string file, string targetFolder);
        FeatureInfo GetFeatureInfoForCurrentUser();
    }
}
