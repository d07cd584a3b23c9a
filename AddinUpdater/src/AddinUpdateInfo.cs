/*
 * Carries the result of an update check, which is the kind of update chosen plus the server's
 * version data, from CheckForUpdates to ProcessUpdate and LaunchUpdater.
 */
using CoreNew.SeldaNix.SecurePerimeterModel;

namespace AddinUpdater
{
    public class AddinUpdateInfo: IAddinUpdateInfo
    {
        public UpdateType _updateType { get; set; }
        public VersionInfo _versionInfo { get; set; }
               
        public AddinUpdateInfo(UpdateType updateType, VersionInfo versionInfo)
        {
            _updateType = updateType;
            _versionInfo = versionInfo;
        }
    }
}
