using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Analytics;
using CoreNew.SeldaNix;
using Infrastructure;
using Infrastructure.Enums;
using Infrastructure.Model;
using MessagingService;
using MessagingService.Enum;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using MixPanelEventProcessor;
using OutlookClient;
using OutlookClient.Extension;
using OutlookClient.Wrappers;
using Security.SeldaNix;
using Xunit;
using OlPattern = Microsoft.Office.Interop.Outlook.RecurrencePattern;

namespace Tests
{
    /// <summary>
    /// The Outlook client with the CoreNew handlers, joined as the add-in's start joins them, on
    /// the Outlook stand-in, against the meeting service served from 127.0.0.1; only the WPF data
    /// service is a test double. Marshal.ReleaseComObject throws on the stand-in's objects, so
    /// a flow that reaches it (AddUserProperty, GetUserPropertyVal) is checked up to there.
    /// </summary>
    public class OutlookClientTests : IDisposable
    {
        /// <summary>
        /// The link in this text becomes the item's Location, and its two path parts are the
        /// meeting id and role passcode that the app launch carries: 555 and 1234.
        /// </summary>
        const string Join = "Join https://seldanix.com/555/1234";
        /// <summary>
        /// The scope's user 7 is the id that every service path in Answer is keyed on.
        /// </summary>
        const string Token = "{\"access_token\":\"tok\",\"refresh_token\":\"ref\",\"expires_in\":3600,\"scope\":{\"user\":\"7\"}}";
        readonly HttpListener listener = new HttpListener();
        readonly List<string> requests = new List<string>();
        /// <summary>
        /// A feature is reported available only while its name is in this set; SignIn adds to it.
        /// </summary>
        readonly HashSet<string> features = new HashSet<string>();
        readonly Dialogs data = new Dialogs();
        readonly Application app = new Application();
        readonly Outlook client;
        readonly string folder = Path.Combine(Path.GetTempPath(), "outlookclient-" + Guid.NewGuid().ToString("N"));

        public OutlookClientTests()
        {
            // Each request is kept as "METHOD path body"; the lock pairs with the one in Request,
            // which reads the list from the test's thread.
            string apiUrl = TestHelpers.Listen(listener, (request, body) =>
            {
                lock (requests)
                    requests.Add(request.HttpMethod + " " + request.Url.AbsolutePath + " " + body);
                return (200, Answer(request.HttpMethod, request.Url.AbsolutePath, body));
            });
            Directory.CreateDirectory(folder);
            // These settings make the client look signed in as user 7 and send every call to the
            // listener.
            Settings.SeldaNixApiUrl = apiUrl;
            Settings.OutlookVersion = 15;
            Configuration.Instance.Token = Token;
            Configuration.Instance.UserId = "7";
            Configuration.Instance.UserFullName = "Ann Lee";
            Configuration.Instance.LoggedIn = true;
            Configuration.Instance.IsPersonalMeeting = false;

            var server = new SecurePerimeterRestApi();
            var auth = new SeldaNixServerAuthentication(new SeldaNixRepository(), data);
            // The sign-in loads the user's features, as at the add-in's start.
            auth.DataPublisher += (sender, e) => client.Login(sender as bool?);
            var handler = new SeldaNixMeetingHandler(auth, server);
            var schedule = new SeldaNixSchedule(handler, auth);
            var meeting = new SeldaNixMeeting(handler, new SeldaNixLaunch(handler, new SeldaNixBrowserLaunch(), new SeldaNixAppLauncher(), data, auth), schedule, new SeldaNixDelegate(handler, schedule, data, auth))
            {
                SettingHandler = new SeldaNixMeetingSettingHandler(data, server, handler, auth),
                MeetingInitializer = new SeldaNixMeetingInitializer(handler, auth)
            };
            client = new Outlook(app, "1.0", meeting, data, new IndigoAnalytics(new OutlookAppTokenManager(server)), MixPanelEventManager.Instance, new SeldaNixLogUploader("ann@example.com"));
            // OutlookActiveItems is static, so each test sets it again and starts with no active
            // item.
            OutlookActiveItems.App = app;
            OutlookActiveItems.Client = client;
            OutlookActiveItems.ActiveItem = null;
            Connect(new OutlookExplorerContainer(app.ActiveExplorer()));
            // Only inspectors that hold an appointment are joined, and each is connected before
            // its moderator content is updated.
            app.Inspectors.NewInspector += inspector =>
            {
                var container = new OutlookInspectorContainer(inspector, client.MeetingMedium);
                if (container.Appointment != null)
                {
                    Connect(container);
                    client.UpdateModeratorContent(container);
                }
            };
        }

        public void Dispose()
        {
            listener.Close();
            // Removes the settings a sign-in saved, so the next test starts from the state set up
            // here.
            new SeldaNixRepository().Delete();
            Directory.Delete(folder, true);
        }

        void Connect(OutlookItemBase container)
        {
            container.UpdateMeeting += client.UpdateMeeting;
            container.DeleteMeeting += client.DeleteAppointment;
            container.ShowMessage += client.ShowMessage;
        }

        /// <summary>
        /// Every meeting has numericMeetingId 555; only the service id and the personal flag
        /// differ. The flag is written as a JSON literal, "true" or "false".
        /// </summary>
        static string Meeting(long id, bool personal) =>
            "{\"id\":" + id + ",\"numericMeetingId\":555,\"isPersonalMeeting\":" + personal.ToString().ToLower() +
            ",\"addAttendeePasscode\":false,\"advancedMeetingOptions\":{\"encryptionType\":\"NO_ENCRYPTION\",\"moderatorPasscode\":\"mod\"}}";

        /// <summary>The service's answer; a new meeting is 1002 when personal, else 1001.</summary>
        string Answer(string method, string path, string body)
        {
            // Matches a feature query; group 1 is the feature name, which is echoed back.
            var feature = Regex.Match(path, "^/sp/user/7/feature/(\\w+)/tok$");
            if (path == "/v1/user/ann/security-profile")
                return "{\"authenticationType\":\"PASSWORD\",\"enterpriseId\":5}";
            if (path == "/oauth2/token")
                return Token;
            if (feature.Success)
                return "{\"name\":\"" + feature.Groups[1].Value + "\",\"available\":" + features.Contains(feature.Groups[1].Value).ToString().ToLower() + ",\"editable\":false}";
            // The body check needs the request serialized with no space after the colon; a
            // personal meeting comes back as 1002, any other as 1001.
            if (method == "POST" && path == "/user/7/meeting")
                return body.Contains("\"isPersonalMeeting\":true") ? Meeting(1002, true) : Meeting(1001, false);
            if (method == "GET" && path == "/user/7/meeting/1001")
                return Meeting(1001, false);
            // Every meeting id gets the same invite texts.
            if (Regex.IsMatch(path, "^/sp/user/7/meeting/\\d+/mail$"))
                return "{\"participantContent\":\"" + Join + "\",\"moderatorContent\":\"Host https://seldanix.com/555/mod\"}";
            if (path == "/sp/7/user-room-setting/tok")
                return "{\"addAttendeePasscode\":false,\"advancedMeetingOptions\":{\"encryptionType\":\"NO_ENCRYPTION\"}}";
            if (path == "/sp/user/7/sales-mode")
                return "{\"defaultEndpoint\":\"BROWSER\"}";
            // The delegator list is empty; every other path answers an empty object.
            return path == "/sp/user/7/delegator-info" ? "[]" : "{}";
        }

        /// <summary>
        /// Gives the latest request whose method and path equal start, or null. The added space
        /// keeps "PUT /sp/7/user-room-setting" from also matching its "/tok" path.
        /// </summary>
        string Request(string start)
        {
            lock (requests)
                return requests.LastOrDefault(r => r.StartsWith(start + " "));
        }

        /// <summary>Loads the user's features as sign-in does.</summary>
        void SignIn(params string[] on)
        {
            // Features go in before Login, which asks the service for them.
            features.UnionWith(on);
            client.Login(false);
        }

        /// <summary>Opens a new appointment (its inspector joins the client) and schedules a meeting into it, as the ribbon does.</summary>
        AppointmentItem ScheduleIntoOpenAppointment()
        {
            AppointmentItem item = app.CreateItem(OlItemType.olAppointmentItem);
            item.Start = DateTime.Today.AddHours(10);
            item.End = item.Start.AddHours(1);
            // Display raises NewInspector, which joins the item to the client before the meeting
            // is added to the active appointment.
            item.Display();
            bool cancelled, noAlias;
            client.AddMeeting(client.ActiveAppointment, null, out cancelled, out noAlias);
            return item;
        }

        [Fact]
        public void ScheduleWritesInviteLocationMarkerAndMeetingId()
        {
            AppointmentItem item = ScheduleIntoOpenAppointment();

            Assert.NotNull(Request("POST /user/7/meeting"));
            Assert.Contains(Join, item.Body);
            Assert.Equal("https://seldanix.com/555/1234", item.Location);
            Assert.Equal("{SeldaNix}", item.Companies);
            Assert.Equal(OlMeetingStatus.olMeeting, item.MeetingStatus);
            // The user property holds the service id 1001, while MeetingId is the numeric id 555.
            Assert.Equal("1001", item.UserProperties.Find("RALSATIX Mid").Value);
            Assert.Equal(555, client.ActiveModelAppointment.MeetingId);
        }

        [Fact]
        public void AddMeetingWithExplorerActiveSchedulesIntoItem()
        {
            // With the explorer active and no inspector, the item is passed in directly and never
            // displayed.
            OutlookActiveItems.ActiveItem = new OutlookExplorerContainer(app.ActiveExplorer());
            AppointmentItem item = app.CreateItem(OlItemType.olAppointmentItem);
            item.Start = DateTime.Today.AddHours(10);
            item.End = item.Start.AddHours(1);
            bool cancelled, noAlias;

            client.AddMeeting(item, null, out cancelled, out noAlias);

            Assert.Contains(Join, item.Body);
        }

        [Fact]
        public void JoinLaunchesInstalledAppWithMeetingIdAndCode()
        {
            // RegisterLauncher registers the bjnb scheme to write into the log; the finally block
            // removes it again for later tests.
            string log = TestHelpers.RegisterLauncher(folder);
            try
            {
                Assert.True(client.JoinMeeting("https://seldanix.com/555/1234"));

                // The payload is Base32 (A-Z, 2-7, '=' padding) and decodes to the JSON checked
                // below.
                var uri = Regex.Match(TestHelpers.WaitFor(log), "^bjnb://meeting/([A-Z2-7=]+)\\?ctxver=1\\.0\\.0$");
                Assert.True(uri.Success);
                string json = TestHelpers.FromBase32(uri.Groups[1].Value);
                Assert.Contains("\"meeting_id\":\"555\"", json);
                Assert.Contains("\"role_passcode\":\"1234\"", json);
                Assert.Contains("\"user_full_name\":\"Ann Lee\"", json);
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree("bjnb");
            }
        }

        [Fact]
        public void DefaultSettingsFromDialogReachService()
        {
            // Signed out at a fresh start: the first click signs the user in.
            typeof(SeldaNixMeetingInitializer).GetProperty("UsersValues", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Configuration.Instance.Token = null;
            Configuration.Instance.LoggedIn = false;
            features.Add("schedule_personal_meeting_rollout");
            // Both credential dialogs answer ann/secret. Any other dialog is the settings one, and
            // answering it also sets IsPersonalMeeting.
            data.Answer = type =>
            {
                if (type == SeldaNixDataType.LatestUserName || type == SeldaNixDataType.UserCredentials)
                    return new Dictionary<eKey, string> { { eKey.UserName, "ann" }, { eKey.PassWord, "secret" } };
                Configuration.Instance.IsPersonalMeeting = true;
                return new Dictionary<eKey, string>
                {
                    { eKey.PersonalAddAttendeePasscode, "True" }, { eKey.MeetingDisallowChat, "True" },
                    { eKey.MeetingPasscode, "4321" }, { eKey.IsBrowserSalesMode, "True" }
                };
            };

            client.DefaultMeetingSettings(null);

            Assert.Equal(SeldaNixDataType.MeetingSettings, data.Type);
            Assert.Equal("True", data.Shown[eKey.IsPersonalMeetingEnabled]);
            // The "/tok" path and the plain user-room-setting path are separate requests;
            // Request's trailing space keeps them apart.
            Assert.Contains("\"addAttendeePasscode\":true", Request("PUT /sp/7/user-room-setting/tok"));
            Assert.Contains("\"moderatorPasscode\":\"4321\"", Request("PUT /sp/7/user-room-setting"));
            Assert.Contains("\"disallowChat\":true", Request("PUT /sp/7/user-room-setting"));
            Assert.Contains("\"choice\":true", Request("PUT /sp/user/7/personalmeetingsetting"));
            Assert.Contains("BROWSER", Request("PUT /sp/user/7/sales-mode"));
        }

        [Fact]
        public void MeetingSettingsSwitchToPersonalSchedulesPersonalMeeting()
        {
            SignIn("schedule_personal_meeting_rollout");
            AppointmentItem item = ScheduleIntoOpenAppointment();
            // Answering the settings dialog with TypeOfMeeting "True" switches the scheduled
            // meeting to personal.
            data.Answer = type => new Dictionary<eKey, string> { { eKey.TypeOfMeeting, "True" }, { eKey.PersonalAddAttendeePasscode, "True" }, { eKey.PersonalShowAllAttendeesInMeetingInvite, "True" } };

            client.EditMeetingSettings(null);

            Assert.Equal(SeldaNixDataType.ScheduleMeetingSettings, data.Type);
            // The dialog was shown with the meeting not personal.
            Assert.Equal("False", data.Shown[eKey.TypeOfMeeting]);
            // This is the second POST; the first one created 1001 when the item was scheduled.
            string sent = Request("POST /user/7/meeting");
            Assert.Contains("\"isPersonalMeeting\":true", sent);
            Assert.Contains("\"addAttendeePasscode\":true", sent);
            Assert.Contains("\"showAllParticipantsInIcs\":true", sent);
            Appointment ap = client.ActiveModelAppointment;
            Assert.Equal("1002", ap.Id);
            Assert.Equal("1001", ap.PreviousId);
            Assert.True(ap.IsPersonal);
            Assert.Equal("1002", item.UserProperties.Find("RALSATIX Mid").Value);
        }

        [Fact]
        public void ClosingUnsavedDraftDeletesItsMeeting()
        {
            AppointmentItem item = ScheduleIntoOpenAppointment();

            // Closing reaches Marshal.ReleaseComObject, which throws here, so only the delete
            // request sent before that point is checked.
            Record.Exception(() => item.GetInspector.Close(OlInspectorClose.olDiscard));

            Assert.NotNull(Request("DELETE /user/7/meeting/1001"));
        }

        [Fact]
        public void TrimsInviteFromBody()
        {
            const string dots = ".......................................", participant = "***PARTICIPANT INFORMATION***\n";
            const string organizer = "***MEETING ORGANIZER INFORMATION(THIS WILL NOT BE SENT TO PARTICIPANTS)***\n";
            var item = new AppointmentItem();

            item.RTFBody = Encoding.Default.GetBytes("Agenda\n" + dots + "\n" + Join + "\n" + dots + "\nHost");
            Assert.Equal("Agenda\n", item.TrimSingleInviteContent());
            item.RTFBody = Encoding.Default.GetBytes("Agenda\n" + participant + Join + "\n" + organizer + "Host");
            Assert.Equal("Agenda\n", item.TrimSingleInviteContent());
            // Without arguments only the organizer part is cut; with true the participant part
            // goes as well.
            Assert.Equal("Agenda\n" + participant + Join + "\n", item.TrimContent());
            Assert.Equal("Agenda\n", item.TrimContent(true));
            // With the organizer part first, the participant part cannot be cut after it.
            item.RTFBody = Encoding.Default.GetBytes("Agenda\n" + organizer + "Host\n" + participant + Join);
            Assert.Equal(item.Body, item.TrimContent(true));
            // With both flags, even the text before the organizer part goes in this order.
            Assert.Equal(string.Empty, item.TrimContent(true, true));
        }

        [Fact]
        public void RecurrenceMapsOutlookPattern()
        {
            // No occurrences are given, so the count reads "0"; Instance 2 is the second week.
            var nth = Outlook.GetAppointmentRecurrence(new OlPattern { RecurrenceType = OlRecurrenceType.olRecursMonthNth, Instance = 2 });
            // The type is left at its default and still maps to WEEKLY; the mask is olMonday 2
            // plus olFriday 32, giving 34.
            var weekly = Outlook.GetAppointmentRecurrence(new OlPattern { Interval = 2, NoEndDate = false, Occurrences = 5, DayOfWeekMask = OlDaysOfWeek.olMonday | OlDaysOfWeek.olFriday });

            Assert.Equal(RecurrenceType.MONTHLY, nth.RecurrenceType);
            Assert.Equal(WeekOfMonthType.SECOND, nth.WeekOfMonth);
            Assert.Equal("0", nth.RecurrenceCount);
            Assert.Equal(RecurrenceType.WEEKLY, weekly.RecurrenceType);
            Assert.Equal(2, weekly.Frequency);
            Assert.Equal("5", weekly.RecurrenceCount);
            Assert.Equal(34, weekly.DaysOfWeekMask);
        }

        [Fact]
        public void LargeMeetingPromptAnswerComesFromItsDialog()
        {
            data.Answer = type => new Dictionary<eKey, string> { { eKey.CommonDialogResult, "False" } };

            // This warning is shown through the TwentyFiveParticipants dialog, and that dialog's
            // "False" answer is returned.
            Assert.False(client.ShowMessage(SeldaNixDataType.NonModalViewLargeMeetingWarning));
            Assert.Equal(SeldaNixDataType.TwentyFiveParticipants, data.Type);
        }

        [Fact]
        public void AppointmentOptionsComeFromPersonalOrOneTimeKeys()
        {
            var ap = new Appointment();

            // With true the personal keys are read; encryption together with the PSTN key gives
            // ENCRYPTED_OR_PSTN_ONLY.
            client.SetAppointmentOptions(ap, new Dictionary<eKey, string> { { eKey.optIsPersonal, "True" }, { eKey.OptiPasscode, "True" }, { eKey.OptiIsEncrypted, "True" }, { eKey.OptiIsEncryptedPSTN, "True" } }, true);
            Assert.True(ap.JoinLinkChanged);
            Assert.True(ap.Options.AddAttendeePasscode);
            Assert.Equal("ENCRYPTED_OR_PSTN_ONLY", ap.Options.EncryptionType);

            // With false the one-time keys are read; keys left out read as false, so the passcode
            // option set above is cleared.
            client.SetAppointmentOptions(ap, new Dictionary<eKey, string> { { eKey.sesIsEncrypted, "True" }, { eKey.sesModlessAllowed, "True" } }, false);
            Assert.False(ap.JoinLinkChanged);
            Assert.False(ap.Options.AddAttendeePasscode);
            Assert.Equal("ENCRYPTED_ONLY", ap.Options.EncryptionType);
            Assert.True(ap.Options.IsModeratorLess);
            Assert.False(ap.IsPassCodeModified);
        }

        [Fact]
        public void O365PitchAnswersReachItsMixpanelEvent()
        {
            // Only the upgrade dialog is answered; every other dialog gets null.
            data.Answer = type => type != SeldaNixDataType.O365Upgrade ? null : new Dictionary<eKey, string>
            {
                { eKey.O365ContinueClicked, "True" }, { eKey.O365Continue, "True" },
                { eKey.Get_O365ClickToRun_Clicked, "False" }, { eKey.O365UninstallClicked, "False" }
            };

            client.UpgradePopUp(Outlook.CreateMixPanelEvent("O365_PitchShown", "O365_Pitch_Shown"));
            // The event is queued first and sent in the background once the manager starts, so the
            // check polls for up to 100 x 100 ms, 10 s.
            MixPanelEventManager.Instance.StartMixPanelEventManager();

            var tracked = Mixpanel.MixpanelClient.GetCurrentClient().Tracked;
            for (int i = 0; i < 100 && !tracked.Any(e => e.EventName == "O365_PitchShown"); i++)
                Thread.Sleep(100);
            // Last is taken because the shared tracker may already hold the same event from
            // earlier runs.
            var pitch = tracked.Last(e => e.EventName == "O365_PitchShown").Properties.All;
            Assert.Equal("True", pitch["Is_O365_PitchContinue"]);
            Assert.Equal("True", pitch["Is_O365_PitchDontShow"]);
            Assert.Equal("False", pitch["Is_O365_GetStore"]);
        }

        /// <summary>The WPF data service's double: records what is shown and gives the dialog's answer.</summary>
        class Dialogs : IDataService
        {
            /// <summary>
            /// By default every dialog gets null; Shown and Type keep the last SetData call.
            /// </summary>
            public Func<SeldaNixDataType, Dictionary<eKey, string>> Answer = type => null;
            public Dictionary<eKey, string> Shown;
            public SeldaNixDataType Type;
            public event EventHandler SendLogs_Event;

            public Dictionary<eKey, string> GetData(SeldaNixDataType type, string userName = null) => Answer(type);
            public bool SetData(Dictionary<eKey, string> data, SeldaNixDataType type)
            {
                Shown = data;
                Type = type;
                return true;
            }
            public void Progress(bool show) { }
            public void AuthenticationFail(string text, bool isMaxAttempt = false) { }
            public void UpgradeProgress(SeldaNixDataType type) { }
        }
    }
}
