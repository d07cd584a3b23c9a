using System.Linq;
using System.Threading;
using Mixpanel;
using MixPanelEventProcessor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The analytics queue: events queued on the manager reach the Mixpanel client.
    /// </summary>
    public class MixPanelTests
    {
        [Fact]
        public void ManagerHandsEachQueuedEventToClient()
        {
            var manager = MixPanelEventManager.Instance;
            manager.AddMixPanelEvent(new MixPanelEventInfo("JoinMeeting", _meetingId: "555"));
            // An event with an empty name must be dropped and never tracked.
            manager.AddMixPanelEvent(new MixPanelEventInfo(""));
            manager.AddMixPanelEvent(OutlookClient.Outlook.CreateMixPanelEvent("Settings", "Check_Settings"));
            manager.StartMixPanelEventManager();

            var tracked = MixpanelClient.GetCurrentClient().Tracked;
            // Waits up to 10 seconds for the last queued event, taking the earlier ones as handled
            // by then.
            for (int i = 0; i < 100 && !tracked.Any(e => e.EventName == "Settings"); i++)
                Thread.Sleep(100);

            var join = tracked.Single(e => e.EventName == "JoinMeeting");
            Assert.Equal("555", join.Properties.All["Meeting_Id"]);
            // No subject was given, so "NA" is expected.
            Assert.Equal("NA", join.Properties.All["Meeting_Subject"]);
            Assert.Equal("Check_Settings", tracked.Single(e => e.EventName == "Settings").Properties.All["UserAction"]);
            Assert.DoesNotContain(tracked, e => e.EventName == "");
        }
    }
}
