/*
 * Holds per-user setup values: email, OAuth token, enterprise domain, a hard participant limit,
 * endpoint and personal-meeting flags, and a set of FeatureInfo switches.
 */
using Security.SeldaNix.OAuth;
using CoreNew.SeldaNix.SecurePerimeterModel;
namespace CoreNew.SeldaNix.Models
{
    public class SeldaNixUserInitializers
    {
        public string Email { get; set; }
        public FeatureInfo IsSingleInviteEnabled { get; set; }
        public bool IsPersonalMeeting { get; set; } = false;
        /// <summary>
        /// The explicit null and false initializers match the defaults, so a feature that was never
        /// loaded reads as null, not as disabled.
        /// </summary>
        public FeatureInfo ForcePersonal { get; set; } = null;
        public FeatureInfo DefaultPersonal { get; set; } = null;
        public FeatureInfo EnablePersonal { get; set; } = null;
        public FeatureInfo O365UpgradePitch { get; set; } = null;
        public FeatureInfo O365Uninstall { get; set; } = null;
        public FeatureInfo O365Continue { get; set; } = null;
        public FeatureInfo EnableModerator { get; set; } = null;
        public FeatureInfo AllowLocationDelete { get; set; } = null;
        public FeatureInfo AllowModeratorUrl { get; set; } = null;
        public OAuthResponse Token { get; set; }
        /// <summary>
        /// Defaults to 0 when not set.
        /// </summary>
        public int MaxParticipantsHardLimit { get; set; }
        public string EnterpriseDomain { get; set; }
        public bool IsBrowserEndPoint { get; set; }
        public FeatureInfo EnableSalesMode { get; set; }
    }
}
