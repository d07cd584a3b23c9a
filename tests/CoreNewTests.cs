using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CoreNew.SeldaNix;
using CoreNew.SeldaNix.SecurePerimeterModel;
using Infrastructure;
using Infrastructure.Enums;
using Infrastructure.Model;
using MessagingService;
using MessagingService.Enum;
using Microsoft.Win32;
using Security.SeldaNix;
using Security.SeldaNix.OAuth;
using Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The meeting jobs of CoreNew (schedule, delegate, launch, settings, user features), joined
    /// as the add-in joins them, against the meeting service served from 127.0.0.1; only the WPF
    /// data service is a stand-in.
    /// </summary>
    public class CoreNewTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, (int, string)> answers = new Dictionary<string, (int, string)>();
        readonly HashSet<string> features = new HashSet<string>();
        readonly List<string> requests = new List<string>();
        readonly Dialogs data = new Dialogs();
        readonly SeldaNixServerAuthentication auth;
        readonly SeldaNixMeetingHandler handler;
        readonly SeldaNixSchedule schedule;
        readonly string apiUrl;
        readonly string folder = Path.Combine(Path.GetTempPath(), "corenew-" + Guid.NewGuid().ToString("N"));

        const string Mail = "{\"participantContent\":\"Join https://seldanix.com/555/\",\"moderatorContent\":\"Host https://seldanix.com/555/mod\"}";

        public CoreNewTests()
        {
            apiUrl = TestHelpers.Listen(listener, (request, body) =>
            {
                lock (requests)
                    requests.Add(request.HttpMethod + " " + request.Url.PathAndQuery + " " + body);
                return Answer(request);
            });
            Directory.CreateDirectory(folder);
            Settings.SeldaNixApiUrl = apiUrl;
            Configuration.Instance.Token = Token("tok", "7");
            Configuration.Instance.UserId = "7";
            Configuration.Instance.UserFullName = "Ann Lee";
            Configuration.Instance.IsPersonalMeeting = false;
            auth = new SeldaNixServerAuthentication(new SeldaNixRepository(), data);
            handler = new SeldaNixMeetingHandler(auth, new SecurePerimeterRestApi());
            schedule = new SeldaNixSchedule(handler, auth);
        }

        public void Dispose()
        {
            listener.Close();
            new SeldaNixRepository().Delete();
            Directory.Delete(folder, true);
        }

        static string Token(string access, string user) =>
            "{\"access_token\":\"" + access + "\",\"refresh_token\":\"ref\",\"expires_in\":3600,\"scope\":{\"user\":\"" + user + "\"}}";

        static string Meeting(long id, bool personal) =>
            "{\"id\":" + id + ",\"numericMeetingId\":555,\"isPersonalMeeting\":" + personal.ToString().ToLower() +
            ",\"addAttendeePasscode\":true,\"isLargeMeeting\":true,\"advancedMeetingOptions\":{\"encryptionType\":\"ENCRYPTED_ONLY\",\"moderatorLess\":true,\"moderatorPasscode\":\"mod\"}}";

        static string Feature(string name, bool on) => "{\"name\":\"" + name + "\",\"available\":" + on.ToString().ToLower() + ",\"editable\":false}";

        (int, string) Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            (int, string) answer;
            if (answers.TryGetValue(request.HttpMethod + " " + request.Url.PathAndQuery, out answer))
                return answer;
            if (path == "/oauth2/tokenInfo")
                return (200, "{\"user\":\"7\"}");
            if (path == "/oauth2/token")
                return (200, Token("deltok", "42"));
            var feature = Regex.Match(path, "^/sp/user/7/feature/(\\w+)/tok$");
            if (feature.Success)
                return (200, Feature(feature.Groups[1].Value, features.Contains(feature.Groups[1].Value)));
            return (404, "{}");
        }

        string Request(string start)
        {
            lock (requests)
                return requests.LastOrDefault(r => r.StartsWith(start));
        }

        /// <summary>
        /// Loads the user's and the delegator's features as sign-in does; the delegator 42
        /// (boss@example.com) has personal meetings enabled and forced, and no single invite.
        /// </summary>
        SeldaNixMeetingInitializer SignIn(params string[] ownerFeatures)
        {
            features.UnionWith(ownerFeatures);
            answers["GET /v1/user/7/enterprise_profile?access_token=tok"] = (200, "{\"customLandingDomain\":\"acme\",\"enterpriseName\":\"Acme\"}");
            answers["GET /sp/user/7/billing-info/tok"] = (200, "{\"maxParticipantsHardLimit\":50}");
            answers["GET /sp/user/7/delegator-info"] = (200, "[{\"active\":true,\"delegator\":{\"id\":42,\"emailId\":\"boss@example.com\"}}]");
            answers["GET /sp/user/7/delegator-info/42"] = (200, "{\"delegator\":{\"features\":[" + Feature("schedule_personal_meeting_rollout", true) + "," +
                Feature("schedule_personal_meeting", true) + "," + Feature("outlook_one_section", false) + "]}}");
            var initializer = new SeldaNixMeetingInitializer(handler, auth);
            initializer.FetchUserValues("7", Utility.Deserialize<OAuthResponse>(Configuration.Instance.Token), false);
            return initializer;
        }

        [Fact]
        public void ScheduleGivesAppointmentWithIdsAndInviteTexts()
        {
            answers["POST /user/7/meeting"] = (200, Meeting(1001, false));
            answers["GET /sp/user/7/meeting/1001/mail"] = (200, Mail);

            Appointment ap = schedule.ScheduleMeeting(1000, 2000, null, "UTC");

            Assert.Equal("1001", ap.Id);
            Assert.Equal(555, ap.MeetingId);
            Assert.Equal("Join https://seldanix.com/555/", ap.ParticipantContent);
            Assert.Equal("Host https://seldanix.com/555/mod", ap.ModeratorContent);
            Assert.Equal("mod", ap.ModeratorLink.Code);
            string sent = Request("POST /user/7/meeting");
            Assert.Contains("\"start\":1000", sent);
            Assert.Contains("\"timezone\":\"UTC\"", sent);
            Assert.Contains("\"isPersonalMeeting\":false", sent);
        }

        [Fact]
        public void DelegateMapsFolderOwnerAndSchedulesWithDelegatorToken()
        {
            SignIn("outlook_one_section");
            var delegation = new SeldaNixDelegate(handler, schedule, data, auth);
            answers["POST /user/42/meeting"] = (200, Meeting(2002, true));
            answers["GET /sp/user/42/meeting/2002/mail"] = (200, Mail);
            answers["POST /user/7/meeting"] = (200, Meeting(1001, false));
            answers["GET /sp/user/7/meeting/1001/mail"] = (200, Mail);

            delegation.UpdateOwner(new[] { "BOSS@example.com" });
            Assert.Equal("42", SeldaNixDelegate.CurrentDelegator);
            Appointment delegated = delegation.DelegateMeeting(new[] { "other@example.com", "BOSS@example.com" });
            Appointment own = delegation.DelegateMeeting(new[] { "other@example.com" });

            Assert.Equal("2002", delegated.Id);
            Assert.True(delegated.IsDelegatedAppointment);
            Assert.False(delegated.ShowSingleInviteToHost);
            Assert.Contains("\"isPersonalMeeting\":true", Request("POST /user/42/meeting"));
            Assert.Equal("1001", own.Id);
            Assert.False(own.IsDelegatedAppointment);
            Assert.True(own.ShowSingleInviteToHost);
            Assert.Null(SeldaNixDelegate.CurrentDelegator);
        }

        [Fact]
        public void GetUpdateAndDeleteMeeting()
        {
            answers["GET /user/7/meeting/1001"] = (200, Meeting(1001, false));
            answers["PUT /user/7/meeting/1001"] = (200, Meeting(1001, false));
            answers["DELETE /user/7/meeting/1001"] = (200, "");
            answers["GET /sp/user/7/meeting/1001/mail"] = (200, Mail);
            var ap = new Appointment();

            Assert.Equal(OperationResult.SUCCESS, schedule.GetMeeting("1001", ref ap));
            Assert.Equal(555, ap.MeetingId);
            Assert.Equal("ENCRYPTED_ONLY", ap.Options.EncryptionType);
            Assert.True(ap.Options.AddAttendeePasscode && ap.Options.SilentEntry && ap.Options.ModeratorLess);

            ap.StartTime = 5000;
            ap.ParticipantContent = null;
            ap.Body = "Agenda";
            ap.Attendees = new[] { "bob@example.com" };
            Assert.Equal(OperationResult.SUCCESS, schedule.UpdateMeeting(ref ap));
            string sent = Request("PUT /user/7/meeting/1001");
            Assert.Contains("\"start\":5000", sent);
            Assert.Contains("\"description\":\"Agenda\"", sent);
            Assert.Contains("\"attendees\":[\"bob@example.com\"]", sent);
            Assert.Equal("Join https://seldanix.com/555/", ap.ParticipantContent);

            Assert.Equal(OperationResult.SUCCESS, schedule.DeleteScheduleMeeting(ap));
            Assert.NotNull(Request("DELETE /user/7/meeting/1001"));
        }

        [Fact]
        public void ServiceErrorsGiveTheirOwnResults()
        {
            answers["GET /user/7/meeting/1"] = (403, "{}");
            answers["PUT /user/7/meeting/1"] = (400, "{}");
            answers["DELETE /user/7/meeting/1"] = (500, "{}");
            answers["PUT /user/7/meeting/2"] = (200, "");
            var ap = new Appointment { Id = "1" };
            var unanswered = new Appointment { Id = "2" };

            Assert.Equal(OperationResult.NOAUTH, schedule.GetMeeting("1", ref ap));
            Assert.Equal(OperationResult.BadRequest, schedule.UpdateMeeting(ref ap));
            Assert.Equal(OperationResult.ERROR, schedule.DeleteScheduleMeeting(ap));
            Assert.Equal(OperationResult.Failure, schedule.UpdateMeeting(ref unanswered));

            // Signed out, and the sign-in is cancelled.
            Configuration.Instance.Token = null;
            Assert.Equal(OperationResult.NOAUTH, schedule.GetMeeting("1", ref ap));
            Assert.Equal(OperationResult.NOAUTH, schedule.UpdateMeeting(ref ap));
            Assert.Equal(OperationResult.NOAUTH, schedule.DeleteScheduleMeeting(ap));
        }

        [Fact]
        public void LaunchOpensUserRoomInBrowser()
        {
            answers["GET /sp/7/user-room-setting"] = (200, "{\"numericId\":555,\"moderatorPasscode\":\"mod\"}");
            data.Web = true;
            var browser = new Browser();
            var launch = new SeldaNixLaunch(handler, browser, new SeldaNixAppLauncher(), data, auth);

            Assert.Equal(OperationResult.Success, launch.LaunchMeeting("", null));

            Assert.Equal(apiUrl + "/555/mod/", browser.Opened);
        }

        [Fact]
        public void LaunchOpensInstalledAppWithBase32LaunchData()
        {
            string log = TestHelpers.RegisterLauncher(folder);
            answers["GET /sp/7/user-room-setting"] = (200, "{\"numericId\":555,\"moderatorPasscode\":\"mod\"}");
            try
            {
                var launch = new SeldaNixLaunch(handler, new SeldaNixBrowserLaunch(), new SeldaNixAppLauncher(), data, auth);

                Assert.Equal(OperationResult.Success, launch.LaunchMeeting("", null));

                var uri = Regex.Match(TestHelpers.WaitFor(log), "^bjnb://meeting/((?:[A-Z2-7=]{8})+)\\?ctxver=1\\.0\\.0$");
                Assert.True(uri.Success);
                string json = TestHelpers.FromBase32(uri.Groups[1].Value);
                Assert.Contains("\"meeting_id\":\"555\"", json);
                Assert.Contains("\"access_token\":\"tok\"", json);
                Assert.Contains("\"user_full_name\":\"Ann Lee\"", json);
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree("bjnb", false);
            }
        }

        [Fact]
        public void SettingsGiveKeysForNewAndScheduledMeeting()
        {
            SignIn("meeting_setting_moderatorless", "schedule_personal_meeting_rollout", "schedule_personal_meeting_as_default");
            var settings = new SeldaNixMeetingSettingHandler(data, handler.ServerHandler, handler, auth);
            answers["GET /sp/7/user-room-setting/tok"] = (200, "{\"addAttendeePasscode\":true,\"isLargeMeeting\":false,\"advancedMeetingOptions\":{\"encryptionType\":\"ENCRYPTED_OR_PSTN_ONLY\",\"videoBestFit\":true}}");
            answers["GET /sp/7/user-room-setting"] = (200, "{\"isModeratorLess\":true,\"moderatorPasscode\":\"mod\",\"encryptionType\":\"NO_ENCRYPTION\"}");
            answers["GET /user/7/meeting/1001"] = (200, Meeting(1001, false));

            var fresh = settings.Get(null);
            var scheduled = settings.Get(new Appointment { Id = "1001" });

            Assert.Equal("False", fresh[eKey.participantCanSetModeratorPasscode]);
            Assert.Equal("True", fresh[eKey.isPersonalMeeting]);
            Assert.Equal("True", fresh[eKey.personalCheckBox]);
            Assert.Equal("True", fresh[eKey.personalAddAttendeePasscode]);
            Assert.Equal("True", fresh[eKey.personalIsEncrypted]);
            Assert.Equal("True", fresh[eKey.personalIsTeleParticipantConnected]);
            Assert.Equal("True", fresh[eKey.isPersonalVideoBestFit]);
            Assert.Equal("True", fresh[eKey.advancedModeratorLess]);
            Assert.Equal("False", fresh[eKey.advancedIsEncrypted]);
            Assert.Equal("mod", fresh[eKey.advancedModeratorPasscode]);
            Assert.Equal("False", scheduled[eKey.isPersonalMeeting]);
            Assert.Equal("True", scheduled[eKey.advancedAddAttPasscode]);
            Assert.Equal("True", scheduled[eKey.advancedSilentEntry]);
            Assert.Equal("True", scheduled[eKey.advancedModeratorLess]);
            Assert.Equal("True", scheduled[eKey.advancedIsEncrypted]);
            Assert.Equal("False", scheduled[eKey.advancedIsTeleParticipantConnected]);
            Assert.Equal("False", scheduled[eKey.addPersonalCheckBox]);
        }

        [Fact]
        public void SettingsUpdateBuildsRoomsAndSetSendsThem()
        {
            var settings = new SeldaNixMeetingSettingHandler(data, handler.ServerHandler, handler, auth);
            answers["PUT /sp/7/user-room-setting"] = (200, "{}");
            answers["PUT /sp/7/user-room-setting/tok"] = (200, "{}");
            var edited = new Dictionary<eKey, string>
            {
                { eKey.personalAddAttendeePasscode, "True" }, { eKey.personalIsEncrypted, "True" }, { eKey.personalIsTeleParticipantConnected, "True" },
                { eKey.advancedDisallowChat, "True" }, { eKey.advancedIsEncrypted, "True" }, { eKey.advancedModeratorPasscode, "1234" }
            };

            var personal = (UserAdvancedMeetingSettings)settings.Update(edited, true);
            var room = (AdvancedMeetingOptions)settings.Update(edited, false);

            Assert.True(personal.AddAttendeePasscode);
            Assert.Equal(EncryptionType.ENCRYPTED_OR_PSTN_ONLY, personal.AdvanceMeetingSettings.EncryptionType);
            Assert.Null(personal.AdvanceMeetingSettings.SilentEntry);
            Assert.True(room.DisallowChat);
            Assert.Equal(EncryptionType.ENCRYPTED_ONLY, room.EncryptionType);
            Assert.Equal("1234", room.ModeratorPasscode);
            Assert.True(settings.Set(new object[] { room, personal }));
            Assert.Contains("\"moderatorPasscode\":\"1234\"", Request("PUT /sp/7/user-room-setting "));
            Assert.Contains("\"encryptionType\":\"ENCRYPTED_OR_PSTN_ONLY\"", Request("PUT /sp/7/user-room-setting/tok"));
            Assert.Single(Regex.Matches(Request("PUT /sp/7/user-room-setting/tok"), "isLargeMeeting"));
        }

        [Theory]
        [InlineData(true, true, false, true)]
        [InlineData(true, false, true, true)]
        [InlineData(false, false, true, false)]
        public void SignInAppliesPersonalMeetingRulesAndDelegatorFeatures(bool enabled, bool forced, bool byDefault, bool personal)
        {
            var owner = new List<string> { "outlook_one_section" };
            if (enabled) owner.Add("schedule_personal_meeting_rollout");
            if (forced) owner.Add("schedule_personal_meeting");
            if (byDefault) owner.Add("schedule_personal_meeting_as_default");
            Configuration.Instance.IsPersonalMeeting = !personal;

            var users = SignIn(owner.ToArray()).GetUserValues();

            Assert.Equal(personal, Configuration.Instance.IsPersonalMeeting);
            Assert.True(users["7"].IsSingleInviteEnabled.Available);
            Assert.Equal("acme", users["7"].EnterpriseDomain);
            Assert.Equal(50, users["7"].MaxParticipantsHardLimit);
            Assert.Equal("boss@example.com", users["42"].Email);
            Assert.Equal("deltok", users["42"].Token.AccessToken);
            Assert.True(users["42"].IsPersonalMeeting);
            Assert.False(users["42"].IsSingleInviteEnabled.Available);
            Assert.Null(users["42"].O365UpgradePitch);
        }

        [Fact]
        public void DelegateChecksTheStoredTokenOnceAfterAnEarlierLoginPrompt()
        {
            var delegation = new SeldaNixDelegate(handler, schedule, data, auth);
            answers["POST /user/7/meeting"] = (200, Meeting(1001, false));
            answers["GET /sp/user/7/meeting/1001/mail"] = (200, Mail);
            string stored = Configuration.Instance.Token;
            Configuration.Instance.Token = null;
            Assert.Null(delegation.DelegateMeeting(new string[0]).Id);
            Configuration.Instance.Token = stored;
            int checks = requests.Count(r => r.StartsWith("GET /oauth2/tokenInfo"));

            Assert.Equal("1001", delegation.DelegateMeeting(new string[0]).Id);

            Assert.Equal(checks + 1, requests.Count(r => r.StartsWith("GET /oauth2/tokenInfo")));
        }

        [Fact]
        public void DelegatorWithoutTokenGetsNoEarlierReadToken()
        {
            answers["POST /oauth2/token"] = (401, "{}");
            SignIn();
            var delegation = new SeldaNixDelegate(handler, schedule, data, auth);
            delegation.UpdateOwner(new[] { "other@example.com" });
            Assert.Equal("tok", SeldaNixDelegate.CurrentDelegatorToken.AccessToken);

            delegation.UpdateOwner(new[] { "boss@example.com" });

            Assert.Null(SeldaNixDelegate.CurrentDelegatorToken);
        }

        [Fact]
        public void SignInKeepsOwnerWhenAFeatureFetchFails()
        {
            answers["GET /sp/user/7/feature/outlook_to_o365_pitch/tok"] = (404, "{}");

            var users = SignIn("outlook_one_section").GetUserValues();

            Assert.True(users["7"].IsSingleInviteEnabled.Available);
            Assert.False(Configuration.Instance.O365UpgradePitch);
        }

        [Fact]
        public void SettingsWithoutDefaultPersonalFlagTakeTheLocalChoice()
        {
            answers["GET /sp/user/7/feature/schedule_personal_meeting_as_default/tok"] = (404, "{}");
            SignIn("schedule_personal_meeting_rollout");
            answers["GET /sp/7/user-room-setting/tok"] = (200, "{\"advancedMeetingOptions\":{}}");
            answers["GET /sp/7/user-room-setting"] = (200, "{}");
            answers["PUT /sp/user/7/personalmeetingsetting"] = (200, "{\"choice\":true}");
            var settings = new SeldaNixMeetingSettingHandler(data, handler.ServerHandler, handler, auth);
            Configuration.Instance.IsPersonalMeeting = true;

            Assert.Equal("True", settings.Get(null)[eKey.personalCheckBox]);
            Assert.True(settings.updatePersonalMeeting("7", true).choice);
        }

        [Fact]
        public void SettingsSwitchProgressOffWhenTheMeetingIsMissing()
        {
            SignIn();
            var settings = new SeldaNixMeetingSettingHandler(data, handler.ServerHandler, handler, auth);

            Assert.Null(settings.Get(new Appointment { Id = "9" }));

            Assert.False(data.Busy);
        }

        [Fact]
        public void PolicyUpdatesAfterDelegatedSettingsGoToTheUser()
        {
            SignIn("schedule_personal_meeting_rollout");
            new SeldaNixDelegate(handler, schedule, data, auth).UpdateOwner(new[] { "boss@example.com" });
            var settings = new SeldaNixMeetingSettingHandler(data, handler.ServerHandler, handler, auth);
            answers["PUT /sp/user/7/personalmeetingsetting"] = (200, "{\"choice\":true}");
            answers["PUT /sp/user/7/sales-mode"] = (200, "{\"defaultEndpoint\":\"BROWSER\"}");
            settings.Get(new Appointment { Id = "2002", IsDelegatedAppointment = true });

            Assert.True(settings.updatePersonalMeeting("7", true).choice);
            Assert.True(settings.updateSalesMode("7", true));
        }

        [Fact]
        public void LogUploadOnAnotherThreadRunsAfterAnEarlierOne()
        {
            string log = Path.Combine(folder, "Log.csv");
            File.WriteAllText(log, "2024-01-01,INFO,Tests,plain\n");
            var uploader = new SeldaNixLogUploader("ann@example.com");

            uploader.UploadLogs(Path.Combine(folder, "gone", "Log.csv"), "It froze", null, true);
            var thread = new Thread(() => uploader.UploadLogs(log, "It froze", null, true));
            thread.Start();
            thread.Join();

            for (int i = 0; i < 50 && Directory.GetFiles(folder, "Debug_*").Length == 0; i++)
                Thread.Sleep(100);
            Assert.NotEmpty(Directory.GetFiles(folder, "Debug_*"));
        }

        /// <summary>
        /// The browser's stand-in: Mono here hands no URL to a browser, so the URL is kept.
        /// </summary>
        class Browser : CoreNew.IBrowser
        {
            public string Opened;
            public bool BrowserLaunch(string url) { Opened = url; return true; }
        }

        /// <summary>
        /// The WPF data service's stand-in: the launch data set, whose account setting chooses
        /// the browser or the app.
        /// </summary>
        class Dialogs : IDataService
        {
            public bool Web, Busy;
            public event EventHandler SendLogs_Event;

            public Dictionary<eKey, string> GetData(SeldaNixDataType type, string userName = null) =>
                type == SeldaNixDataType.Launch ? new Dictionary<eKey, string> { { eKey.CanAttendViaWeb, Web.ToString() } } : null;

            public bool SetData(Dictionary<eKey, string> data, SeldaNixDataType type) => true;
            public void Progress(bool show) { Busy = show; }
            public void AuthenticationFail(string text, bool isMaxAttempt = false) { }
            public void UpgradeProgress(SeldaNixDataType type) { }
        }
    }
}
