using CoreNew.SeldaNix.SecurePerimeterModel;

namespace AddinUpdater
{
    public class AddinUpdateInfo: IAddinUpdateInfo
    {
        public UpdateType _updateype { get; set; }
        public VersionInfo _versionInfo { get; set; }
               
        public AddinUpdateInfo(UpdateType updateype, VersionInfo versionInfo)
        {
            _updateype = updateype;
            _versionInfo = versionInfo;
        }
    }
}
