/*
 * Loads a user's feature switches, enterprise profile, delegator list and billing limit from the
 * service's REST API. It caches them in a static dictionary keyed by the owner's user id and by
 * each delegator's id. FetchUserValues is the entry point. A full load clears the cache and starts
 * three parallel tasks: owner features plus enterprise profile, delegators, and billing. It can
 * wait for them, and always starts a fourth task that waits for all three and reports the slowest
 * elapsed time to MixPanel. A sync call with a filled cache only refreshes delegation tokens.
 * Several results also go into the global Configuration singleton.
 */
using MixPanelEventProcessor;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RestSharp;
using Infrastructure;
using Infrastructure.Model;
using CoreNew.SeldaNix.SecurePerimeterModel;
using Security.SeldaNix.OAuth;
using Security.SeldaNix;
using CoreNew.SeldaNix;
using CoreNew.SeldaNix.Models;
using System.Diagnostics;

namespace CoreNew.SeldaNix
{
    /// <summary>
    /// The three task fields hold the tasks of the latest full load so AddToMixPanel can wait on
    /// them. The cache and lock are static, so every instance shares them.
    /// </summary>
    public class SeldaNixMeetingInitializer : IMeetingInitalizer
    {
        private Security.IMeetingHandler _meetingHandler;
        private Security.IAuthenticationService<Infrastructure.IServerResponse> _authenticationService;
        /// <summary>
        /// Supplies the billing limit read by the third load task.
        /// </summary>
        private SeldaNixBillingDetails billing_obj = new SeldaNixBillingDetails();
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();
        /// <summary>
        /// Created on the first FetchUserValues call. Holds one entry for the owner, keyed by the
        /// userid argument, and one per delegator, keyed by the delegator id as a string.
        /// </summary>
        internal static ConcurrentDictionary<string, SeldaNixUserInitializers> UsersValues { get; set; }
        /// <summary>
        /// Static, so feature assignments from the parallel load tasks are serialized across all
        /// instances.
        /// </summary>
        private static readonly object _syncObject = new object();
        /// <summary>
        /// Maps a load task's name to its elapsed time in Stopwatch ticks; AddToMixPanel takes the
        /// largest value.
        /// </summary>
        private ConcurrentDictionary<string, long> Time_dictionary;
        /// <summary>
        /// Created and started on the first report from this instance, then reused.
        /// </summary>
        private MixPanelEventManager MixPanelManager;
        Task fetchUserFeatureTask;
        Task fetchDelFeatureTask;
        Task fetchBillFeatureTask;
        public SeldaNixMeetingInitializer(Security.IMeetingHandler _handler, Security.IAuthenticationService<Infrastructure.IServerResponse> _authenticationservice)
        {
            _meetingHandler = _handler;
            _authenticationService = _authenticationservice;
        }

        /// <summary>
        /// Returns a new dictionary, so adding or removing keys does not touch the cache, but the
        /// initializer objects are the same references. Before any load it returns an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, SeldaNixUserInitializers> GetUserValues()
        {
            return UsersValues != null ? UsersValues.ToDictionary(kvp => kvp.Key, kvp => kvp.Value) : new Dictionary<string, SeldaNixUserInitializers>();
        }

        /// <summary>
        /// When isSync is null the caller does not wait for the tasks. When it has any value, the
        /// caller blocks until all three finish. When it is true and the cache is non-empty, only
        /// delegation tokens are refreshed. Failures are logged, not thrown.
        /// </summary>
        public void FetchUserValues(string userid, OAuthResponse token, bool? isSync)
        {
            if (UsersValues == null)
                UsersValues = new ConcurrentDictionary<string, SeldaNixUserInitializers>();

            try
            {
                var userInitializer = new SeldaNixUserInitializers()
                {
                    Token = token
                };
                // With an empty cache even isSync true falls through to a full load, and then
                // waits because isSync is not null.
                if (UsersValues.Count > 0 && isSync != null && isSync.Value)
                {
                    GetAndUpdateDelegatorInformation(userid, token, true);
                    return;
                }
                // Clearing first drops delegators removed on the server. Until the tasks add
                // entries again, readers see a partial or empty cache.
                UsersValues.Clear();
                // A new timing dictionary is made on every full load. AddToMixPanel reads this
                // field, so the three tasks and the reporting task must all see the same instance.
                Time_dictionary = new ConcurrentDictionary<string, long>();
                // Runs the owner feature calls one after another, then the enterprise profile. The
                // owner entry is added only after all of these, so delegator entries may appear
                // before it.
                fetchUserFeatureTask = Task.Factory.StartNew(() =>
                {
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    FetchAllFeatureOwner(userInitializer, userid, token.AccessToken);
                    FetchEnterpriseInformation(userInitializer, userid, token.AccessToken);
                    // These settings are read after both fetches. If a feature call failed, its
                    // FeatureInfo is unset and the setting is off.
                    Configuration.Instance.O365UpgradePitch = userInitializer.O365UpgradePitch?.Available == true;
                    Configuration.Instance.O365Continue = userInitializer.O365Continue?.Available == true;
                    Configuration.Instance.O365Uninstall = userInitializer.O365Uninstall?.Available == true;
                    stopwatch.Stop();
                    // TryAdd leaves any entry already under this key in place.
                    UsersValues.TryAdd(userid, userInitializer);
                    Time_dictionary.TryAdd("fetchUserFeatureTask", stopwatch.Elapsed.Ticks);
                });
                // Runs beside the owner task and adds the delegator entries itself.
                fetchDelFeatureTask = Task.Factory.StartNew(() =>
                {
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    GetAndUpdateDelegatorInformation(userid, token, false);
                    stopwatch.Stop();
                    Time_dictionary.TryAdd("fetchDelFeatureTask", stopwatch.Elapsed.Ticks);
                });
                fetchBillFeatureTask = Task.Factory.StartNew(() =>
                {
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    // The same billing value is stored on the owner entry and in the global
                    // configuration.
                    userInitializer.MaxParticipantsHardLimit = Configuration.Instance.maxParticipantsHardLimit = billing_obj.FetchBillingInfo(token.Scope.User, token.AccessToken);
                    stopwatch.Stop();
                    Time_dictionary.TryAdd("fetchBillFeatureTask", stopwatch.Elapsed.Ticks);
                });
                var taskArray = new Task[3] { fetchUserFeatureTask, fetchDelFeatureTask, fetchBillFeatureTask };
                if (isSync != null)
                {
                    // An exception escaping any task surfaces here as an AggregateException and is
                    // logged by the catch below. Without this wait, such exceptions are not
                    // observed in this method.
                    Task.WaitAll(taskArray);
                }
                // The report task does its own waiting, so the caller never blocks on MixPanel.
                Task.Factory.StartNew(() => { AddToMixPanel(); });
            }
            catch (Exception e)
            {
                Logger.Error("Error while fetching uservalues", e);
            }
        }

        /// <summary>
        /// With isSync false it builds a new cache entry per delegator. With isSync true it only
        /// replaces the token on entries already present. It relies on UsersValues having been
        /// created by FetchUserValues. An exception stops the loop, so later delegators are skipped
        /// and only logged.
        /// </summary>
        private void GetAndUpdateDelegatorInformation(string userId, OAuthResponse token, bool isSync)
        {
            try
            {
                Logger.Info("Inside GetDelegatorInformation method");
                // A null token or empty access token skips the request; nothing is added or
                // updated.
                if (token != null && !string.IsNullOrEmpty(token.AccessToken))
                {
                    // The access token argument carries an extra refresh=true query parameter
                    // appended after it.
                    var getDelegatorsListResponse = _meetingHandler.ServerHandler.GetStream(string.Format(Resources.SeldaNixDelegatorsListForUser, token.Scope.User, token.AccessToken + "&refresh=true"));
                    Logger.Info("Get Delegator Information response recived");
                    foreach (var item in Utils.Utility.Deserialize<List<DelegatorInfo>>(getDelegatorsListResponse))
                    {
                        OAuthResponse delegationtoken = null;
                        // Full-load path: each delegator gets its own token, features and personal
                        // meeting setting.
                        if (!isSync)
                        {
                            if (item.delegator != null)
                            {
                                Logger.Info("Delegator info is found");
                                var delegatorInitializer=new SeldaNixUserInitializers();
                                delegatorInitializer.Email = item.delegator.emailId;
                                Logger.Info(string.Format("Delegator adding to dictionary is {0}", item.delegator.emailId));
                                // The cast throws if the service returns another type; the outer
                                // catch then ends the loop.
                                delegationtoken = (OAuthResponse)_authenticationService.GetDelegationToken(item.delegator.id, token);
                                // Fetched with the owner's token. A null result leaves the
                                // delegate's feature fields unset.
                                var delegatorInfoAgg = GetDelegatorInfoAgg(item.delegator.id, token);
                                this.FillDelegatorFeature(delegatorInitializer, delegatorInfoAgg, item.delegator.id.ToString());
                                // This passes false so the preference is stored on the delegate's
                                // own entry, not in the global Configuration. True is the owner
                                // path (see FetchAllFeatureOwner).
                                this.SetPersonalMeetingConfigurationForUser(false, delegatorInitializer);
                                delegatorInitializer.Token = delegationtoken;
                                // TryAdd keeps the first entry if the list repeats a delegator id.
                                UsersValues.TryAdd(item.delegator.id.ToString(), delegatorInitializer);
                                Logger.Info("Delegator added to list");
                            }
                        }
                        else
                        {
                            // Sync path: no new entries are made, so delegators added on the
                            // server since the last full load stay absent.
                            if (item.delegator != null)
                            {
                                delegationtoken = (OAuthResponse)_authenticationService.GetDelegationToken(
                                    item.delegator.id, token);
                                // Only delegators already cached get the new token.
                                if (UsersValues.ContainsKey(item.delegator.id.ToString()))
                                    UsersValues[item.delegator.id.ToString()].Token = delegationtoken;
                            }
                        }
                    }
                }
                Logger.Info("Complete GetDelegatotInformation method");
            }
            catch (Exception ex)
            {
                Logger.Error("Not able to get delegator list.Hence returning to blank list", ex);
            }
        }

        /// <summary>
        /// Builds the URL from the global Configuration.Instance.UserId, not from the token's user,
        /// plus the delegator id and access token. Returns the deserialized body, or null when the
        /// response is null or an exception is caught.
        /// </summary>
        public static DelegatorAggregateInfo GetDelegatorInfoAgg(int DelegatorId, OAuthResponse token)
        {
            try
            {
                var _client = new RestClient(Settings.SeldaNixApiUrl);
                var request = new RestRequest(string.Format(Resources.SeldaNixDelegatorsInfo, Configuration.Instance.UserId, DelegatorId, token.AccessToken), Method.GET);
                var response = _client.Execute<DelegatorAggregateInfo>(request);
                return response != null ? response.Data : null;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
            return null;
        }

        /// <summary>
        /// Each feature call catches its own errors, so one failing name leaves only its field
        /// unset and the loop goes on.
        /// </summary>
        private void FetchAllFeatureOwner(SeldaNixUserInitializers userInitializers, string userid, string token)
        {
            // Each name is mapped to a field by the switch in the fill method; a name missing from
            // that switch is ignored.
            var features = new List<string>() {
            "outlook_to_o365_pitch", "outlook_to_o365_pitch_uninstall_control", "outlook_to_o365_pitch_continue_control",//O365
            "schedule_personal_meeting", "schedule_personal_meeting_as_default", "schedule_personal_meeting_rollout", //personal_account_feature
            "meeting_setting_moderatorless",// moderator
	        "outlook_one_section", // single invite feature
            "windows_addin_allow_location_delete", // Allow location delete
            "windows_addin_moderator_url",// Allow moderator url
            "default_join_options_2" }; //sales_mode
              
            foreach (var feature in features)
            {
                Logger.Info(string.Format("fectching feature {0} for owner",feature));
                FetchFeatureForOwner(userInitializers, userid, token, feature);
                Logger.Info(string.Format("fectching feature {0} for owner is complete", feature));
            }
            // Must run after the loop, since it reads the enable, force and default personal
            // meeting fields set there.
            this.SetPersonalMeetingConfigurationForUser(true,userInitializers);
        }
           
        private FeatureInfo FetchFeatureForOwner(SeldaNixUserInitializers userInitializers, string userid, string token, string featurename)
        {
            try
            {
                Logger.Info("Inside fetch single invite feature method for owner");
                // The response is mapped onto the initializer under the shared lock before it is
                // returned.
                var response = _meetingHandler.ServerHandler.Get<FeatureInfo>(string.Format(Resources.SeldaNixFeatureApi, userid, featurename, token));
                FillBlueJeanUserInitializerFeatures(userInitializers, userid, featurename, response);
                Logger.Info(string.Format("single invite feature fetched with result {0}", response));
                return response;
            }
            catch (Exception e)
            {
                Logger.Error("Error while fetching single invite feature.Hence returning false", e);
                return null;
            }
        }

        /// <summary>
        /// Sets the enterprise landing domain on the initializer and the enterprise name in the
        /// global configuration. On an error, values assigned before the failure remain.
        /// </summary>
        private void FetchEnterpriseInformation(SeldaNixUserInitializers userInitializers, string userid, string token)
        {
            try
            {
                Logger.Info("Inside fetch enterprise information for owner");
                dynamic responseContent = RestSharp.SimpleJson.DeserializeObject(_meetingHandler.ServerHandler.GetStream(string.Format("/v1/user/{0}/enterprise_profile?access_token={1}", userid, token)));
                userInitializers.EnterpriseDomain = responseContent.customLandingDomain;
                Infrastructure.Model.Configuration.Instance.EnterpriseName = responseContent.enterpriseName != null ? responseContent.enterpriseName : null;
                Logger.Info("Finished fetch enterprise information for owner");
            }
            catch (Exception e)
            {
                Logger.Error("Error while fetching enterprise information",e);
            }

        }
        /// <summary>
        /// Ignores any passed token and reads the access token from the JSON in
        /// Configuration.Instance.Token. Returns true only when defaultEndpoint equals "BROWSER"
        /// exactly, with ordinal, case-sensitive comparison. Any failure returns false.
        /// </summary>
        public bool FetchDefaultEndPoint(string userid)
        {
            try
            {
                Logger.Info("Inside fetch default end point");
                dynamic response = RestSharp.SimpleJson.DeserializeObject(Configuration.Instance.Token);
                dynamic result = RestSharp.SimpleJson.DeserializeObject(_meetingHandler.ServerHandler.GetStream(string.Format("/v1/user/{0}/?access_token={1}", userid, response.access_token)));
                return result != null && result.defaultEndpoint == "BROWSER";
            }
            catch (Exception e)
            {
                Logger.Error("Error while fetching default end point", e);
                return false;
            }
        }
        /// <summary>
        /// When isOwner is true, the global Configuration.IsPersonalMeeting is set. Otherwise
        /// the value is set on the given initializer. Enable and force together mean true. Enable
        /// without force uses the default flag. Neither means false. Force without enable matches
        /// no branch, so the previous value stays.
        /// </summary>
        private void SetPersonalMeetingConfigurationForUser(bool isOwner, SeldaNixUserInitializers userInitializer)
        {
            try
            {
                if (isOwner == true)
                {
                    if (userInitializer != null)
                    {
                        // Reading Available on an unset feature throws; the catch logs it and
                        // IsPersonalMeeting keeps its previous value.
                        if (userInitializer.EnablePersonal.Available == true &&
                                userInitializer.ForcePersonal.Available == true)
                        {
                            Configuration.Instance.IsPersonalMeeting = true;
                        }
                        else if (userInitializer.EnablePersonal.Available == true &&
                                userInitializer.ForcePersonal.Available == false)
                        {
                            // For example, enable true, force false and default true gives true;
                            // default false gives false.
                            Configuration.Instance.IsPersonalMeeting = userInitializer.DefaultPersonal.Available;
                        }
                        else if (userInitializer.EnablePersonal.Available == false &&
                                userInitializer.ForcePersonal.Available == false)
                        {
                            Configuration.Instance.IsPersonalMeeting = false;
                        }
                        Logger.Info("Local personal meeting preference set. => " + Configuration.Instance.IsPersonalMeeting.ToString());
                    }
                    else
                    {
                        // With a null initializer the global value is left as it was.
                        Logger.Info("Local personal meeting preference not set since user Initialiser is empty. ");
                    }
                }
                else
                {
                    // Delegate path: the result stays on the initializer and the global
                    // configuration is not touched.
                    if (userInitializer != null)
                    {
                        if (userInitializer.EnablePersonal.Available == true &&
                                userInitializer.ForcePersonal.Available == true)
                        {
                            userInitializer.IsPersonalMeeting = true;
                        }
                        else if (userInitializer.EnablePersonal.Available == true &&
                                userInitializer.ForcePersonal.Available == false)
                        {
                            userInitializer.IsPersonalMeeting = userInitializer.DefaultPersonal.Available;
                        }
                        else if (userInitializer.EnablePersonal.Available == false &&
                                userInitializer.ForcePersonal.Available == false)
                        {
                            userInitializer.IsPersonalMeeting = false;
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the exception message.
                Logger.Error("Error while setting local personal meeting preference value. Exception =>" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills only the five personal meeting, moderator and single invite features from the
        /// aggregate already fetched. A null aggregate, delegator or feature list, or an empty
        /// list, leaves every field unset.
        /// </summary>
        private void FillDelegatorFeature(SeldaNixUserInitializers userInitializers,DelegatorAggregateInfo aggInfo, string userId)
        {
            var delegatorFeatures = new List<string>() { "schedule_personal_meeting", "schedule_personal_meeting_as_default", "schedule_personal_meeting_rollout",//personal_account_feature
            "meeting_setting_moderatorless","outlook_one_section"};
            try
            {
                Logger.Info("Inside FillDelegatorFeature Method");
                if (aggInfo != null && aggInfo.delegator != null && aggInfo.delegator.features != null && aggInfo.delegator.features.Count > 0)
                {
                    foreach (var feature in delegatorFeatures)
                    {
                       // Find returns the first entry whose Name matches exactly,
                       // case-sensitively. A name absent from the list leaves its field unset.
                       var val = aggInfo.delegator.features.Find(f => f.Name.Equals(feature));
                        if (val != null)
                        {
                            // Uses the same mapping as the owner path, so both write the same
                            // fields under the shared lock.
                            this.FillBlueJeanUserInitializerFeatures(userInitializers, userId, feature, val);
                        }
                    }
                }
                Logger.Info("FillDelegatorFeature Complete");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while fetching features for delegators", ex);
            }
        }

        private void FillBlueJeanUserInitializerFeatures(SeldaNixUserInitializers userInitializers,string userId,string feature, FeatureInfo val)
        {
            // The owner task and the delegator task call this at the same time; the lock makes the
            // assignments happen one at a time.
            lock (_syncObject)
            {
                switch (feature)
                {
                    case "outlook_to_o365_pitch":
                        userInitializers.O365UpgradePitch = val;
                        Logger.Info(string.Format(
                            "Enable personal for userid {0} found to be {1}", userId, val.Available));
                        break;
                    case "outlook_to_o365_pitch_uninstall_control":
                        userInitializers.O365Uninstall = val;
                        Logger.Info(string.Format(
                            "Enable personal for userid {0} found to be {1}", userId, val.Available));
                        break;
                    case "outlook_to_o365_pitch_continue_control":
                        userInitializers.O365Continue = val;
                        Logger.Info(string.Format(
                            "Enable personal for userid {0} found to be {1}", userId, val.Available));
                        break;
                    // schedule_personal_meeting fills ForcePersonal and
                    // schedule_personal_meeting_rollout fills EnablePersonal;
                    // SetPersonalMeetingConfigurationForUser reads these fields.
                    case "schedule_personal_meeting":
                        userInitializers.ForcePersonal = val;
                        Logger.Info(string.Format(
                            "Force personal for userid {0} found to be {1}", userId, val.Available));
                        break;
                    case "schedule_personal_meeting_as_default":
                        userInitializers.DefaultPersonal = val;
                        Logger.Info(string.Format(
                            "Default personal for userid {0} found to be {1}", userId, val.Available));
                        break;
                    case "schedule_personal_meeting_rollout":
                        userInitializers.EnablePersonal = val;
                        Logger.Info(string.Format(
                            "Enable personal for userid {0} found to be {1}", userId, val.Available));
                        break;
                    case "meeting_setting_moderatorless":
                        userInitializers.EnableModerator = val;
                        Logger.Info(string.Format(
                            "Enable Moderator for userid {0} found to be {1}", userId, val.Available));
                        break;
                    case "outlook_one_section":
                        userInitializers.IsSingleInviteEnabled = val;
                        Logger.Info(string.Format(
                            "SingleInviteFeature for userid {0} found to be {1}", userId, val.Available));
                        break;
                    case "windows_addin_allow_location_delete":
                        // Logs the whole FeatureInfo object rather than its Available flag.
                        Logger.Info(string.Format("Allow location delete feature found to be {0}", val));
                        userInitializers.AllowLocationDelete = val;
                        break;
                    case "windows_addin_moderator_url":
                        Logger.Info(string.Format("Allow moderator url feature found to be {0}", val.Available));
                        userInitializers.AllowModeratorUrl = val;
                        break;
                    case "default_join_options_2":
                        Logger.Info(string.Format("Enable sales mode feature found to be {0}",val.Available));
                        userInitializers.EnableSalesMode = val;
                        break;
                    // Unknown feature names change nothing.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Waits on the tasks stored by the latest full load. If any faulted, WaitAll throws,
        /// nothing is reported and the error is logged.
        /// </summary>
        private void AddToMixPanel()
        {
            try
            {
                Task.WaitAll(fetchUserFeatureTask, fetchDelFeatureTask, fetchBillFeatureTask);
                // Reads the timing dictionary after the wait, so it holds one entry per finished
                // task.
                long[] values = Time_dictionary.Values.ToArray();
                if (values != null)
                {
                    if (MixPanelManager == null)
                    {
                        MixPanelManager = MixPanelEventManager.Instance;
                        MixPanelManager.StartMixPanelEventManager();
                    }
                    // All twelve constructor strings are empty; only the event names and time are
                    // set.
                    var mixpanelData = new MixPanelEventInfo("", "", "", "", "", "", "", "", "", "", "", "");
                    mixpanelData.EventName = "FeatureFetchTime";
                    mixpanelData.EventId = "Feature_Fetch_Time";
                    // Takes the slowest task's elapsed time, in 100ns ticks, as DateTime ticks.
                    // TimeOfDay wraps past 24 hours, so 36,000,000,000 ticks gives "01:00:00".
                    var time = new DateTime(values.Max());
                    // TimeSpan's default format gives hh:mm:ss plus a seven-digit fraction when
                    // needed, so 15,000,000 ticks becomes "00:00:01.5000000".
                    mixpanelData.TimeTaken = time.TimeOfDay.ToString();
                    mixpanelData.TrackingEvt.EventName = "FeatureFetchTime";
                    MixPanelManager.AddMixPanelEvent(mixpanelData);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while adding Tracking Fetch time to MixPanel ", ex);
            }
        }
    }
}
