/*
 * Decides whether a meeting is scheduled for the signed-in user or on behalf of a delegator, and
 * exposes which token and feature values apply. All state is static, so instances share it, and
 * the constructor must run first because it supplies the authentication service, schedule handler
 * and delegator list. DelegateMeeting loads the stored token and prompts for login when it is
 * missing. It then maps the owners through UpdateCurrentDelegator before choosing a plain or
 * delegated appointment, and AssignOwner remaps the same way. CurrentDelegatorToken and
 * CurrentUserFeatures then read the CurrentDelegator that mapping left behind and look it up in
 * SeldaNixMeetingInitializer.UsersValues.
 */
using Analytics;
using CoreNew.SeldaNix.SecurePerimeterModel;
using Infrastructure;
using Infrastructure.Model;
using MessagingService;
using Newtonsoft.Json;
using Security;
using Security.SeldaNix.OAuth;
using System;
using System.Collections.Generic;
using System.Net;
using Utils;

namespace CoreNew.SeldaNix
{

    public class SeldaNixDelegate : IDelegate
    {
        #region SeldaNixDelegate properties

        /// <summary>
        /// Every field is static, so each new instance's constructor replaces the handlers and the
        /// delegator list for all callers, including the static members.
        /// </summary>
        static Ischedule _schedulehandler = null;
        private static IDataService _dataService = null;
        static DelegatorList _delegatorlist = null;
        static IMeetingHandler _meetinghandler = null;
        /// <summary>
        /// Holds the last token loaded, obtained or checked; CurrentDelegatorToken falls back to
        /// it, so it may still be an earlier call's value or null.
        /// </summary>
        static OAuthResponse token = null;
        /// <summary>
        /// Created empty by the constructor and exposed through DelegatorToken; no member of this
        /// class adds entries.
        /// </summary>
        static Dictionary<int, OAuthResponse> _delegatorstoken = null;
        static string[] _owner = null;
        /// <summary>
        /// True only while UpdateCurrentDelegator's last run matched an owner email;
        /// DelegateMeeting branches on it.
        /// </summary>
        static bool IsRalsatixDelegate = false;
        static bool _notloggedin = false;
        static readonly object _syncObject = new object();
        static IAuthenticationService<OAuthResponse> serverAuthObj_def = null;
        const string schedule_personal_meeting_as_default = "schedule_personal_meeting_as_default";
        private static Infrastructure.ICustomLogger Logger = Infrastructure.NLogLogger.CreateLoggerInstance();

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Initialize the delegate handler
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="schedule"></param>
        /// <param name="dataservice"></param>
        /// <param name="oAuthObj"></param>
        public SeldaNixDelegate(IMeetingHandler handler, Ischedule schedule, IDataService dataservice, IAuthenticationService<OAuthResponse> oAuthObj)
        {
            serverAuthObj_def = oAuthObj;
            _meetinghandler = handler;
            _delegatorlist = new DelegatorList();
            _delegatorstoken = new Dictionary<int, OAuthResponse>();
            _schedulehandler = schedule;
            _dataService = dataservice;
        }
        public static Dictionary<int, OAuthResponse> DelegatorToken
        {
            get { return _delegatorstoken; }
        }

        static OAuthResponse m_currentdelegatortoken = null;
        public static OAuthResponse CurrentDelegatorToken
        {
            get
            {
                try
                {
                    // Runs on every get, before the delegator branch, so token holds the signed-in
                    // user's checked token for both the no-delegator path and the failure path.
                    token = serverAuthObj_def.CheckValidToken(true);
                    if (CurrentDelegator != null)
                    {
                        Models.SeldaNixUserInitializers userInitializerValues = null;
                        // When the delegator has no entry, the initializer stays null and reading
                        // Token throws. The catch then returns the signed-in token. A null
                        // delegator token is returned as null, never another user's token.
                        SeldaNixMeetingInitializer.UsersValues.TryGetValue(CurrentDelegator, out userInitializerValues);
                        m_currentdelegatortoken = userInitializerValues.Token;
                    }
                    else
                    {
                        m_currentdelegatortoken = token;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(Resources.LogExcGetUserDeligateTokenInfo, ex);
                    // Any failure, including a null serverAuthObj_def when no instance has been
                    // built, returns whatever token last held, which can be null.
                    m_currentdelegatortoken = token;
                }
                return m_currentdelegatortoken;
            }
        }
        public static string CurrentDelegator { get; private set; }
        public List<DelegatorInfo> Delegators
        {
            get
            {
                return _delegatorlist.Delegators;
            }
        }

        /// <summary>
        /// With isDelegator true and a delegator mapped, returns that delegator's values. Otherwise
        /// returns the signed-in user's values. Returns null when there is no entry or no table.
        /// </summary>
        public static Models.SeldaNixUserInitializers  CurrentUserFeatures(bool isDelegator)
        {
            try
            {
                if (SeldaNixMeetingInitializer.UsersValues != null)
                {
                    // Both bools are evaluated with &; with isDelegator false the signed-in user's
                    // values come back even when a delegator is mapped.
                    if (CurrentDelegator != null & isDelegator)
                    {
                        return SeldaNixMeetingInitializer.UsersValues.ContainsKey(CurrentDelegator) ? SeldaNixMeetingInitializer.UsersValues[CurrentDelegator] : null;
                    }
                    else
                    {
                        return SeldaNixMeetingInitializer.UsersValues.ContainsKey(Configuration.Instance.UserId) ? SeldaNixMeetingInitializer.UsersValues[Configuration.Instance.UserId] : null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // A failed lookup is logged by its message only and yields null, the same as a
                // missing entry.
                Logger.Error("Unable to fetch CurrentUserFeatures info " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Delegate meeting
        /// </summary>
        /// <param name="owners">owners of the meeting</param>
        /// <returns>scheduled appointment</returns>
        public Appointment DelegateMeeting(string[] owners, long sTime = 0, long eTime = 0, RecurrencePattern rp = null, string tzID = null)
        {
            try
            {
                token = Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token);

                // A missing or unreadable stored token, or an empty access token, forces the login
                // prompt below; a later call with a stored token skips it.
                _notloggedin = false;
                if((token == null) || string.IsNullOrEmpty(token.AccessToken))
                {
                    _notloggedin = true;
                    Logger.Info("User not logged in.Will show login prompt.");
                }

                if (_notloggedin)
                {
                    if (Configuration.Instance.User != null)
                    {
                        // Clears the user-changed flag before prompting, and only when a
                        // configured user exists.
                        Configuration.Instance.IsUserChanged = false;
                    }

                    token = serverAuthObj_def.GetUserLoginAccess();

                    //Cancel if still not logged in
                    if (token == null)
                    {
                        // An empty Appointment marks a cancelled login; the catch blocks return
                        // the same, so callers see cancellation and failure alike.
                        return new Appointment();
                    }

                    Logger.Info("Not Logged in.Getting delegator list");
                }
                Logger.Info("Updating owner with current delegator list.");
                // Must run before the branch below, because it sets IsRalsatixDelegate and
                // CurrentDelegator.
                UpdateCurrentDelegator(owners);

                if (!IsRalsatixDelegate)
                {
                    // The no-argument overload is used here, so sTime, eTime, rp and tzID are not
                    // passed on when no owner maps to a delegator.
                    Appointment ap = _schedulehandler.ScheduleMeeting();

                    ap.IsDelegatedAppointment = false;
                    return ap;
                }

                // Example: owners {"a@x", "b@y"}, where only b@y matches a UsersValues entry keyed
                // K; CurrentDelegator becomes K and the delegated appointment still carries both
                // owners.
                return _schedulehandler.ScheduleMeeting(new Appointment { IsDelegatedAppointment = true, Options = null, AppointmentOwner = owners, StartTime = sTime, EndTime = eTime, Recurrence = rp, Timezone = tzID });
            }
            catch (WebException e)
            {
                // The cast gives null when the failure had no HTTP response, and that case is
                // logged like any other.
                var res = e.Response as HttpWebResponse;
                // Only a 500 reaches the caller. Other web failures are logged and give an empty
                // Appointment.
                if (res != null && res.StatusCode == HttpStatusCode.InternalServerError)
                {
                    throw e;
                }
                Logger.Error("Failed to delegate meeting", e);
                return new Appointment();

            }
            catch (Exception ex)
            {
                Logger.Error("Failed to delegate meeting", ex);
                return new Appointment();
            }
        }

        /// <summary>
        /// Assign the owner
        /// </summary>
        /// <param name="alias"></param>
        public static void AssignOwner(string[] alias)
        {
            try
            {
                // A null alias throws here and is caught below, leaving the previous owner and
                // delegator untouched.
                if (alias.Length != 0)
                {
                    Logger.Info(string.Format("Folder Owner Name {0}", alias[0]));
                    _owner = alias;
                    UpdateCurrentDelegator(_owner);
                }
                else
                {
                    Logger.Error("No Alias found for current folder.");
                }
            }
            catch
            {
                Logger.Error("Unable to update owner of folder.");
            }
        }

        /// <summary>
        /// Instance entry point for the static AssignOwner, so callers holding the IDelegate can
        /// remap the shared delegator.
        /// </summary>
        public void UpdateOwner(string[] alias)
        {
            AssignOwner(alias);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Update the new delegator if available in case of change in other login
        /// </summary>
        /// <param name="owners"></param>
        static bool UpdateCurrentDelegator(string[] owners)
        {
            try
            {
                // Resetting first means every exit, including the catch, leaves no delegator from
                // an earlier call when nothing matches.
                CurrentDelegator = null;
                IsRalsatixDelegate = false;
                foreach (var owner in owners)
                {
                    bool found = false;
                    foreach (KeyValuePair<string, Models.SeldaNixUserInitializers> userInitializer in SeldaNixMeetingInitializer.UsersValues)
                    {
                        // Matches by email, ignoring case under the current culture, but stores
                        // the dictionary key; the first owner in array order with a match wins.
                        if (owner.Equals(userInitializer.Value.Email, StringComparison.CurrentCultureIgnoreCase))
                        {

                            IsRalsatixDelegate = true;
                            CurrentDelegator = userInitializer.Key;
                            found = true;
                            Logger.Info(string.Format("Delegator Mapped is {0}", userInitializer.Value.Email));
                            break;
                        }
                    }
                    if (found)
                    {
                        // Stops the outer loop too, so later owners are never checked once one has
                        // mapped.
                        break;
                    }
                }
                return IsRalsatixDelegate;
            }
            catch
            {
                Logger.Error(string.Format("Failed to map current delegator.Hence delegator for metting schedule will be owner"));
                // A null owners array, a null UsersValues or a null owner entry lands here after
                // the reset, so the caller proceeds with no delegator.
                return false;
            }
        }

        #endregion
    }
}
