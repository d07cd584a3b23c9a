/*
 * Data-contract version record extending SecurePerimeterResponse, with minimum and latest versions
 * and installer, updater and MSI download URLs. Its DataMember attributes give no names, so the
 * serialized names follow the property names. IsIncrementalUpgrade and IsRollback are strings, not
 * bools, so callers must parse them.
 */
using System.Runtime.Serialization;
using Security.SeldaNix.SecurePerimeter;
namespace CoreNew.SeldaNix.SecurePerimeterModel
{
    [DataContract()]
    public class VersionInfo : SecurePerimeterResponse
    {

        [DataMember()]
        public string MinVersion
        { get; set; }

        [DataMember()]
        public string LatestVersion
        { get; set; }

        [DataMember()]
        public string InstallerDownloadurl
        { get; set; }

        [DataMember()]
        public string UpdaterDownloadUrl
        { get; set; }

        [DataMember()]
        public string MsiUpdaterDownloadUrl
        { get; set; }

        [DataMember()]
        public string IsIncrementalUpgrade
        { get; set; }

        [DataMember()]
        public string IsRollback
        { get; set; }

        [DataMember()]
        public string DefaultInstallerUrl
        { get; set; }
    }


}
