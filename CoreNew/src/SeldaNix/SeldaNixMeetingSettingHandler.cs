/*
 * Reads, builds and writes a user's meeting settings against a remote server, and changes two
 * account-level policies. Get obtains a login token, derives personal-meeting flags from per-user
 * feature entries cached in SeldaNixMeetingInitializer.UsersValues, then fetches personal-room and
 * meeting-room settings and flattens everything into a string dictionary keyed by eKey. Update
 * turns such a dictionary back into a personal-room or meeting-room object, and Set PUTs those
 * objects, taking the meeting room at index 0 and the personal room at index 1.
 * updatePersonalMeeting and updateSalesMode PUT policy choices with the token stored in
 * Configuration.Instance; the former also writes its result into the shared cache that Get reads.
 * Failures are logged and turned into null or false, except in Update, which logs and rethrows.
 */
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;

using MessagingService;
using Infrastructure;

using Security;
using Security.SeldaNix.OAuth;

using Infrastructure.Model;
using CoreNew.SeldaNix.Models;
using Utils;
using Infrastructure.Enums;
using Infrastructure.Extension;

using CoreNew.SeldaNix.SecurePerimeterModel;

namespace CoreNew.SeldaNix
{
    /// <summary>
    /// Holds no per-user state of its own beyond the token field; feature flags come from the
    /// static UsersValues map keyed by Configuration.Instance.UserId, so every instance sees the
    /// same cached entries.
    /// </summary>
    public class SeldaNixMeetingSettingHandler : IMeetingSettingHandler
    {
        #region "Properties"

        /// <summary>
        /// Static, so all instances write through one logger.
        /// </summary>
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        /// <summary>
        /// Used here only to switch the progress indicator on and off around Get's server calls.
        /// </summary>
        private IDataService _data { get; set; }
        /// <summary>
        /// Carries every HTTP GET and PUT this class makes; the URLs it receives embed the user and
        /// the access token.
        /// </summary>
        private IServerHandler _server { get; set; }
        private IMeetingHandler _meetinghandler;
        /// <summary>
        /// The token is shared across calls on this instance; Get leaves a delegator's token here
        /// for a delegated appointment. The policy update methods read the signed-in user's
        /// stored token instead.
        /// </summary>
        OAuthResponse token = null;
        /// <summary>
        /// Supplies the signed-in user's token at the start of Get and Set.
        /// </summary>
        private IAuthenticationService<OAuthResponse> serverAuthObj;

        #endregion "Properties"

        /// <summary>
        /// Stores the collaborators only; no token is fetched and no server call is made until a
        /// method runs.
        /// </summary>
        public SeldaNixMeetingSettingHandler(IDataService data, IServerHandler _handler, IMeetingHandler _meeting, IAuthenticationService<OAuthResponse> oAuthObj)
        {
            serverAuthObj = oAuthObj;
            _data = data;
            _server = _handler;
            _meetinghandler = _meeting;
        }

        /// <summary>
        /// Sends the choice only when the cached entry for the signed-in user has personal meetings
        /// enabled and not forced. Returns null when either feature entry is missing, when the
        /// policy blocks the change, when the reply does not deserialize, or on any exception. The
        /// lookup uses Configuration.Instance.UserId rather than the userId argument.
        /// </summary>
        public FeaturePolicyResponseInfo updatePersonalMeeting(string userId, bool isPersonal)
        {
            try
            {
                ConcurrentDictionary<string, SeldaNixUserInitializers> UserSetting = SeldaNixMeetingInitializer.UsersValues;
                FeatureInfo forcePersonal = null, enablePersonal = null;
                // A user with no cached entry leaves both flags null, so the check below fails and
                // the method returns null without calling the server.
                if (UserSetting.ContainsKey(Configuration.Instance.UserId))
                {
                    forcePersonal = UserSetting[Configuration.Instance.UserId].ForcePersonal;
                    enablePersonal = UserSetting[Configuration.Instance.UserId].EnablePersonal;
                }
                if (forcePersonal != null && enablePersonal != null)
                {
                    // If personal meetings are forced, the default is fixed, so nothing is sent.
                    // Example: EnablePersonal.Available true and ForcePersonal.Available false
                    // lets the PUT through; ForcePersonal.Available true skips to return null.
                    if (enablePersonal.Available == true && forcePersonal.Available == false)
                    {
                        FeaturePolicyRequestBody body = new FeaturePolicyRequestBody();
                        body.choice = isPersonal;
                        body.name = "schedule_personal_meeting_as_default";
                        // The signed-in user's stored token, never a delegator's that Get left in
                        // the field. Without one, this line throws, and the catch below returns null.
                        OAuthResponse token = Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token);
                        string response = _server.PUT<FeaturePolicyRequestBody>(string.Format(Resources.DefaultPersonalMeetingPolicyUrl, token.Scope.User, "schedule_personal_meeting_as_default", token.AccessToken), body);
                        FeaturePolicyResponseInfo responseData = Utility.Deserialize<FeaturePolicyResponseInfo>(response);
                        if (responseData != null)
                        {
                            // Mirrors the server-side change into the shared cache, so a later Get
                            // on a draft takes the DefaultPersonal branch and reports
                            // personalCheckBox as True when isPersonal was true. With no
                            // DefaultPersonal entry the cache is left as it is.
                            if (UserSetting[Configuration.Instance.UserId].DefaultPersonal != null)
                                UserSetting[Configuration.Instance.UserId].DefaultPersonal.Available = isPersonal;
                            return responseData;
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to update the personal meeting default", e);
                return null;
            }
        }

        /// <summary>
        /// args is null for a new meeting, otherwise it must be an Appointment, and a different
        /// type fails the cast, which the catch turns into null. The result maps eKey values to
        /// bool strings ("True"/"False") and, for the meeting room, the moderator passcode. Returns
        /// null when no token is obtained or any step throws.
        /// </summary>
        public Dictionary<eKey, string> Get(object args)
        {
            try
            {
                // this method is getting share by schedule or , get meeting set
                Logger.Info(Resources.LogGetMeetingSetting);
                bool isPersonal = false;

                // Overwrites the shared token field on every call, so a delegator's token left by
                // an earlier call is replaced before any request is made.
                token = serverAuthObj.GetUserLoginAccess();
                ConcurrentDictionary<string, SeldaNixUserInitializers> UserSetting = SeldaNixMeetingInitializer.UsersValues;
                if (token != null)
                {
                    Logger.Info(Resources.LogSecurityAuthenticationSuccess);
                    Dictionary<eKey, string> response = new Dictionary<eKey, string>();
                    // Turned on before the server calls; the success path and the catch both turn
                    // it off, while the null-token path returns before it is turned on.
                    _data.Progress(true);
                    Appointment appointment = (Appointment)args;
                    FeatureInfo forcePersonal = null, defaultPersonal = null, enablePersonal = null, enableModerator = null;
                    if (UserSetting.ContainsKey(Configuration.Instance.UserId))
                    {
                        forcePersonal = UserSetting[Configuration.Instance.UserId].ForcePersonal;
                        defaultPersonal = UserSetting[Configuration.Instance.UserId].DefaultPersonal;
                        enablePersonal = UserSetting[Configuration.Instance.UserId].EnablePersonal;
                        enableModerator = UserSetting[Configuration.Instance.UserId].EnableModerator;
                    }

                    // Without a cached moderator entry the participant is allowed to set the
                    // moderator passcode by default ("True").
                    if (enableModerator != null)
                    {
                        if (!response.ContainsKey(eKey.participantCanSetModeratorPasscode))
                        {
                            response.Add(eKey.participantCanSetModeratorPasscode, enableModerator.Editable.ToString());
                        }
                        else
                        {
                            response[eKey.participantCanSetModeratorPasscode] = enableModerator.Editable.ToString();
                        }
                    }
                    else
                    {
                        if (!response.ContainsKey(eKey.participantCanSetModeratorPasscode))
                        {
                            response.Add(eKey.participantCanSetModeratorPasscode, true.ToString());
                        }
                        else
                        {
                            response[eKey.participantCanSetModeratorPasscode] = true.ToString();
                        }
                    }


                    // Personal-meeting options are worked out only for a new meeting or a draft;
                    // an already saved meeting gets isPersonalMeeting and
                    // personalIsDefaultDuration as False and no personalCheckBox entry.
                    if ((appointment != null && appointment.IsDraft) || (appointment == null))
                    {
                        if (enablePersonal != null && enablePersonal.Available)
                        {
                            if (!response.ContainsKey(eKey.isPersonalMeeting))
                            {
                                response.Add(eKey.isPersonalMeeting, true.ToString());
                            }
                            else
                            {
                                response[eKey.isPersonalMeeting] = true.ToString();
                            }
                            // The three branches are tried in order. Forced personal meetings tick
                            // the box and set personalIsDefaultDuration to False; otherwise a
                            // default-on policy ticks the box; otherwise, with force off and
                            // default off or missing, the box follows
                            // Configuration.Instance.IsPersonalMeeting. If none match, for example
                            // ForcePersonal is null and DefaultPersonal is off, personalCheckBox
                            // is left out.
                            if (forcePersonal != null && forcePersonal.Available == true)
                            {
                                if (!response.ContainsKey(eKey.personalIsDefaultDuration))
                                {
                                    response.Add(eKey.personalIsDefaultDuration, false.ToString());
                                }
                                else
                                {
                                    response[eKey.personalIsDefaultDuration] = false.ToString();
                                }
                                if (!response.ContainsKey(eKey.personalCheckBox))
                                {
                                    response.Add(eKey.personalCheckBox, true.ToString());
                                }
                                else
                                {
                                    response[eKey.personalCheckBox] = true.ToString();
                                }
                            }
                            else if (defaultPersonal != null && defaultPersonal.Available == true)
                            {
                                if (!response.ContainsKey(eKey.personalCheckBox))
                                {
                                    response.Add(eKey.personalCheckBox, true.ToString());
                                }
                                else
                                {
                                    response[eKey.personalCheckBox] = true.ToString();
                                }
                            }
                            else if (forcePersonal != null && enablePersonal != null && forcePersonal.Available == false && (defaultPersonal == null || defaultPersonal.Available == false))
                            {
                                if (!response.ContainsKey(eKey.personalCheckBox))
                                {
                                    response.Add(eKey.personalCheckBox, Configuration.Instance.IsPersonalMeeting.ToString());
                                }
                                else
                                {
                                    response[eKey.personalCheckBox] = Configuration.Instance.IsPersonalMeeting.ToString();
                                }
                            }


                        }//check - enablePersonal available false
                        else
                        {
                            // Personal meetings unavailable, or no cached entry at all: both the
                            // option and its checkbox are reported as False.
                            if (!response.ContainsKey(eKey.isPersonalMeeting))
                            {
                                response.Add(eKey.isPersonalMeeting, false.ToString());
                            }
                            else
                            {
                                response[eKey.isPersonalMeeting] = false.ToString();
                            }
                            if (!response.ContainsKey(eKey.personalCheckBox))
                            {
                                response.Add(eKey.personalCheckBox, false.ToString());
                            }
                            else
                            {
                                response[eKey.personalCheckBox] = false.ToString();
                            }
                        }
                    }
                    else
                    {
                        if (!response.ContainsKey(eKey.personalIsDefaultDuration))
                        {
                            response.Add(eKey.personalIsDefaultDuration, false.ToString());
                        }
                        else
                        {
                            response[eKey.personalIsDefaultDuration] = false.ToString();
                        }
                        if (!response.ContainsKey(eKey.isPersonalMeeting))
                        {
                            response.Add(eKey.isPersonalMeeting, false.ToString());
                        }
                        else
                        {
                            response[eKey.isPersonalMeeting] = false.ToString();
                        }
                    }

                    // Requests for a delegated appointment must run as the delegator, so the token
                    // is swapped before any URL is built; it then stays in the field after the
                    // call.
                    if (appointment != null && appointment.IsDelegatedAppointment)
                    {
                        token = SeldaNixDelegate.CurrentDelegatorToken;
                    }

                    UserAdvancedMeetingSettings personalRoom = null;
                    AdvancedMeetingOptions userRoom = null;

                    // The personal-room settings are fetched for every call, for new and existing
                    // meetings alike.
                    personalRoom = _server.Get<SecurePerimeterModel.UserAdvancedMeetingSettings>(string.Format(Resources.SeldaNixPersonalRoomSettingUrl, token.Scope.User, token.AccessToken));
                    // The logged URL puts "****" where the access token goes, so the token does
                    // not reach the log.
                    Logger.Info(string.Format(Resources.LogMeetingSettingUrl, string.Format(Resources.SeldaNixPersonalRoomSettingUrl, token.Scope.User, "****")));
                    // A new meeting has no scheduled record, so the user's room defaults are
                    // loaded directly.
                    if (args == null)
                    {
                        userRoom = _server.Get<AdvancedMeetingOptions>(string.Format(Resources.SeldaNixUserRoomSettingUrl, token.Scope.User, token.AccessToken));
                    }
                    else
                    {
                        // Loads the scheduled meeting by appointment Id; its IsPersonalMeeting
                        // flag decides which settings describe this meeting and is later reported
                        // as addPersonalCheckBox.
                        SecurePerimeterModel.ScheduledMeeting meetingSetting = _server.Get<SecurePerimeterModel.ScheduledMeeting>(string.Format(Resources.SeldaNixDeleteScheduledMeetingUrl, token.Scope.User, appointment.Id, token.AccessToken));
                        isPersonal = meetingSetting.IsPersonalMeeting;
                        if (isPersonal)
                        {
                            // A personal meeting takes its options from the user's room settings,
                            // not from the scheduled record.
                            userRoom = _server.Get<AdvancedMeetingOptions>(string.Format(Resources.SeldaNixUserRoomSettingUrl, token.Scope.User, token.AccessToken));
                        }
                        else
                        {
                            userRoom = meetingSetting.AdvancedMeetingOptions;
                            // A missing attendee-passcode value on the scheduled meeting is read
                            // as False.
                            userRoom.AddAttendeePasscode = meetingSetting.AddAttendeePasscode.HasValue ? meetingSetting.AddAttendeePasscode.Value : false;
                            // Copied across because the dictionary below reads IsModeratorLess,
                            // while the scheduled record fills ModeratorLess.
                            userRoom.IsModeratorLess = userRoom.ModeratorLess;
                            // The scheduled meeting carries silent entry as QuietMode; copying it
                            // keeps advancedSilentEntry in step with the meeting.
                            userRoom.SilentEntry = meetingSetting.QuietMode;
                        }
                    }

                    Logger.Info("Meeting settings API invoked =>" + string.Format(Resources.LogNewMeetingSettingUrl, string.Format(Resources.SeldaNixPersonalRoomSettingUrl, token.Scope.User, "****")));

                    // These keys differ from the ones added above, so Add does not meet a
                    // duplicate; silent entry is read from the top level of the personal room,
                    // matching where Update writes it.
                    if (personalRoom != null)
                    {
                        response.Add(eKey.personalAddAttendeePasscode, personalRoom.AddAttendeePasscode.ToString());
                        response.Add(eKey.personalDisallowChat, personalRoom.AdvanceMeetingSettings.DisallowChat.ToString());
                        response.Add(eKey.personalMeetingRecording, personalRoom.AdvanceMeetingSettings.MeetingRecording.ToString());
                        response.Add(eKey.personalModeratorLess, personalRoom.AdvanceMeetingSettings.ModeratorLess.ToString());
                        response.Add(eKey.personalMuteOnEntry, personalRoom.AdvanceMeetingSettings.MuteOnEntry.ToString());
                        response.Add(eKey.personalShowAllInInvite, personalRoom.AdvanceMeetingSettings.ShowAllAttendeesInMeetingInvite.ToString());
                        response.Add(eKey.isPersonalVideoBestFit, personalRoom.AdvanceMeetingSettings.VideoBestFit.ToString());

                        response.Add(eKey.personalIsEncrypted, personalRoom.AdvanceMeetingSettings.IsEncrypted.ToString());
                        response.Add(eKey.personalIsTeleParticipantConnected, personalRoom.AdvanceMeetingSettings.IsTelePhoneParticpant.ToString());
                        response.Add(eKey.personalSilentEntry, personalRoom.SilentEntry.ToString());
                    }
                    // userRoom stays null only if the server returns nothing, in which case all
                    // advanced keys are omitted.
                    if (userRoom != null)
                    {
                        response.Add(eKey.advancedAddAttPasscode, userRoom.AddAttendeePasscode.ToString());
                        response.Add(eKey.advancedDisallowChat, userRoom.DisallowChat.ToString());
                        response.Add(eKey.advancedMeetingRecording, userRoom.MeetingRecording.ToString());
                        response.Add(eKey.advancedModeratorLess, userRoom.IsModeratorLess.ToString());
                        response.Add(eKey.advancedMuteOnEntry, userRoom.MuteOnEntry.ToString());
                        response.Add(eKey.advancedShowAttendIcs, userRoom.ShowAllAttendesInIcs.ToString());
                        response.Add(eKey.isAdvancedVideoBestFit, userRoom.VideoBestFit.ToString());

                        response.Add(eKey.advancedIsEncrypted, userRoom.IsEncrypted.ToString());
                        response.Add(eKey.advancedIsTeleParticipantConnected, userRoom.IsTelePhoneParticpant.ToString());
                        response.Add(eKey.advancedSilentEntry, userRoom.SilentEntry.ToString());
                        // The passcode is added as returned, unlike the other values, which are
                        // converted to strings.
                        response.Add(eKey.advancedModeratorPasscode, userRoom.ModeratorPasscode);
                    }
                    // UPDATING THE ADDPERSONAL CHECKBOX 
                    response.Add(eKey.addPersonalCheckBox, isPersonal.ToString());

                    // Turns the progress indicator off only after the dictionary is complete; an
                    // exception on the way is handled in the catch, which turns it off as well.
                    _data.Progress(false);
                    return response;
                }
                else { Logger.Error(Resources.LogSecurityAuthenticationFailure + ": Token was Null"); return null; }
            }
            catch (Exception e)
            {
                Logger.Error(Resources.LogExcGetMeetingSetting + "\n Exception => " + e + ". \n Stack trace => \n" + e.StackTrace);
                _data.Progress(false);
                return null;
            }
        }

        /// <summary>
        /// Expects obj[0] to be the meeting-room options and obj[1] the personal-room settings; an
        /// item of another type becomes null through as and is skipped. An array shorter than two
        /// throws, and the catch returns false.
        /// </summary>
        public bool Set(Object[] obj)
        {
            try
            {
                UserAdvancedMeetingSettings PersonalRoom = obj[1] as UserAdvancedMeetingSettings;
                AdvancedMeetingOptions MeetingRoom = obj[0] as AdvancedMeetingOptions;

                // Fetches a fresh login token, replacing any delegator's token that Get left in
                // the field.
                token = serverAuthObj.GetUserLoginAccess();

                if (token != null)
                {
                    bool status = false;

                    // The reply to the meeting-room PUT is discarded, so this request does not
                    // affect the returned status.
                    if (MeetingRoom != null) { var response = _server.PUT<SecurePerimeterModel.AdvancedMeetingOptions>(string.Format(Resources.SeldaNixUserRoomSettingUrl, token.Scope.User, token.AccessToken), MeetingRoom); }
                    if (PersonalRoom != null)
                    {
                        var response = _server.PUT<SecurePerimeterModel.UserAdvancedMeetingSettings>(string.Format(Resources.SeldaNixPersonalRoomSettingUrl, token.Scope.User, token.AccessToken), PersonalRoom);
                        // True only means a personal-room PUT was made without throwing; the reply
                        // is not inspected.
                        status = true;
                    }
                    return status;
                }
                else { return false; }
            }
            catch (Exception x)
            {
                Logger.Error(Resources.LogExcSetMeetingSetting, x);
                return false;
            }
        }

        /// <summary>
        /// Builds a request object from the dictionary without calling the server: a
        /// UserAdvancedMeetingSettings when IsPersonal is true, otherwise an
        /// AdvancedMeetingOptions. These match the types Set reads from index 1 and index 0.
        /// </summary>
        public object Update(Dictionary<eKey, string> data, bool IsPersonal)
        {
            try
            {
                string ModeratorPass = null;
                // TryGetValue leaves ModeratorPass null when the key is absent, and the same value
                // goes to whichever object is built.
                data.TryGetValue(eKey.advancedModeratorPasscode, out ModeratorPass);
                if (IsPersonal)
                {
                    var PersonalRoom = new UserAdvancedMeetingSettings()
                    {
                        AddAttendeePasscode = data.GetValue(eKey.personalAddAttendeePasscode),
                        SilentEntry = data.GetValue(eKey.personalSilentEntry)
                    };
                    // The personal room's silent entry is carried only at the top level, as Get
                    // reads it, so the nested copy is cleared.
                    PersonalRoom.AdvanceMeetingSettings.SilentEntry = null;
                    PersonalRoom.AdvanceMeetingSettings.DisallowChat = data.GetValue(eKey.personalDisallowChat);
                    PersonalRoom.AdvanceMeetingSettings.MeetingRecording = data.GetValue(eKey.personalMeetingRecording);
                    PersonalRoom.AdvanceMeetingSettings.ModeratorLess = data.GetValue(eKey.personalModeratorLess);
                    PersonalRoom.AdvanceMeetingSettings.MuteOnEntry = data.GetValue(eKey.personalMuteOnEntry);
                    PersonalRoom.AdvanceMeetingSettings.VideoBestFit = data.GetValue(eKey.isPersonalVideoBestFit);
                    PersonalRoom.AdvanceMeetingSettings.ShowAllAttendeesInMeetingInvite = data.GetValue(eKey.personalShowAllInInvite);
                    // Encryption and the telephone-participant flag are passed together through
                    // one call instead of being set one by one.
                    PersonalRoom.AdvanceMeetingSettings.UpdateEncryption(data.GetValue(eKey.personalIsEncrypted), data.GetValue(eKey.personalIsTeleParticipantConnected));
                    PersonalRoom.AdvanceMeetingSettings.ModeratorPasscode = ModeratorPass;
                    return PersonalRoom;
                }
                else
                {
                    var MeetingRoom = new AdvancedMeetingOptions()
                    {
                        AddAttendeePasscode = data.GetValue(eKey.advancedAddAttPasscode),
                        SilentEntry = data.GetValue(eKey.advancedSilentEntry),
                        DisallowChat = data.GetValue(eKey.advancedDisallowChat),
                        MeetingRecording = data.GetValue(eKey.advancedMeetingRecording),
                        IsModeratorLess = data.GetValue(eKey.advancedModeratorLess),
                        MuteOnEntry = data.GetValue(eKey.advancedMuteOnEntry),
                        VideoBestFit = data.GetValue(eKey.isAdvancedVideoBestFit),
                        ShowAllAttendesInIcs = data.GetValue(eKey.advancedShowAttendIcs)
                    };
                    // Same combined encryption and telephone-participant update as the personal
                    // branch, applied to the meeting-room object.
                    MeetingRoom.UpdateEncryption(data.GetValue(eKey.advancedIsEncrypted), data.GetValue(eKey.advancedIsTeleParticipantConnected));
                    MeetingRoom.ModeratorPasscode = ModeratorPass;
                    return MeetingRoom;
                }
            }
            catch (Exception x)
            {
                // Unlike the other methods, failures here are logged and then rethrown to the
                // caller, not turned into a return value.
                Logger.Error(Resources.LogExcUpdateMeetingSetting); throw x;
            }
        }

        /// <summary>
        /// Sets the default join endpoint policy to browser or desktop for the user in the stored
        /// token. Returns true only when the reply deserializes and names an endpoint; an empty
        /// reply, an unparsed reply or any exception gives false.
        /// </summary>
        public bool updateSalesMode(string userId, bool isBrowser)
        {
            try
            {
             
                SalesModeFeaturePolicyRequestBody body = new SalesModeFeaturePolicyRequestBody();
                    // Example: isBrowser true sends "BROWSER"; false sends "DESKTOP".
                    body.defaultEndpoint = isBrowser ? "BROWSER" : "DESKTOP";
                // The signed-in user's stored token, never a delegator's that Get left in the
                // field. With no token the dereference throws and the method returns false.
                OAuthResponse token = Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token);
                string response = _server.PUT<SalesModeFeaturePolicyRequestBody>(string.Format(Resources.DefaultSalesModeUpdatePolicyUrl, token.Scope.User, token.AccessToken), body);
                    SalesModeFeatureResponseInfo responseData = Utility.Deserialize<SalesModeFeatureResponseInfo>(response);
                    // A reply without defaultEndpoint is treated as a failed change, even though
                    // the PUT completed.
                    if (responseData!=null && responseData.defaultEndpoint!=null)
                    {
                    
                       return true;
                    }
               
                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to update the default join endpoint", e);
                return false;
            }
        }



    }
}
