namespace Infrastructure.Enums
{
    /// <summary>
    /// Keys for string dictionaries read via GetValue. Underlying values follow declaration order,
    /// so inserting a member shifts every later value.
    /// </summary>
    public enum eKey
    {
        GetErrorLogs,
        LaunchByApp,
        LaunchByBrowser,
        UserName,
        Password,
        SecurityProfile,
        LaunchRequired,
        SAML_Document,
        SAML_Url,
        Token,
        AttendeePasscode,
        ModeratorPasscode,
        VideoBestFit,
        ModeratorLess,
        ShowAllAttendeesInMeetingInvite,
        MeetingRecording,
        MuteOnEntry,
        DisallowChat,
        Encrypt,
        AllowTelephoneParticipant,
        Silententry,
        /// <summary>
        /// PM-prefixed keys repeat the meeting options for personal meetings.
        /// </summary>
        PMAttendeePasscode,
        PMVideoBestFit,
        PMModeratorLess,
        PMShowAllAttendeesInMeetingInvite,
        PMMeetingRecording,
        PMMuteOnEntry,
        PMDisallowChat,
        PMEncrypt,
        PMAllowTelephoneParticipant,
        PMSilententry,
        ShowPersonalMeeting,
        EnableScheduleMeeting,
        EnablePersonalMeeting,
        DefaultPersonaleMeeting,
        FolderOwner,
        IsPersonalMeeting,
        DialogResult,
        IsDontShowChecked,
        IsModeratorOptionEnabled,
        ErrorText,
        Email,
        EnableSalesModes,
        IsBrowserDefaultEndPoint,
		IsO365GetClicked,
		IsUninstallClicked,
		IsContinueClicked
    }
}
