using CoreNew.SeldaNix.SecurePerimeterModel;

namespace AddinUpdater
{
    public class AddinUpdateInfo: IAddinUpdateInfo
    {
        public UpdateType _updateType { get; set; }
        public VersionInfo _versionInfo { get; set; }
               
        public AddinUpdateInfo(UpdateType updateype, VersionInfo versionInfo)
        {
            _updateType = updateype;
            _versionInfo = versionInfo;
        }
    }
}
