// Stand-in for the Indigo analytics client (namespaces Analytics and Analytics.Interfaces), not
// the real library: the service cannot be had here. It records the events it is handed.
using System.Collections.Concurrent;
using Analytics.Interfaces;

namespace Analytics.Interfaces
{
    /// <summary>The analytics client the Outlook client hands its UI events to.</summary>
    public interface IIndigoAnalytics
    {
        void StartProcessor();
        void EnqueueEvent(Analytics analytics);
    }

    /// <summary>Gives the app token the analytics client sends events with.</summary>
    public interface ITokenManager
    {
        string GetAppToken();
    }
}

namespace Analytics
{
    /// <summary>One analytics event: its name and the data that goes with it.</summary>
    public class Analytics
    {
        public string EventName { get; set; }
        public EventData EventData { get; } = new EventData();
    }

    public class EventData
    {
        public string OutlookVersion { get; set; }
        public string EnterpriseId { get; set; }
        public string EnterpriseName { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>The client: records the events enqueued; it sends nothing, so it needs no token.</summary>
    public class IndigoAnalytics : IIndigoAnalytics
    {
        public IndigoAnalytics(ITokenManager tokenManager)
        {
        }

        /// <summary>The events enqueued so far, oldest first.</summary>
        public ConcurrentQueue<Analytics> Events { get; } = new ConcurrentQueue<Analytics>();

        /// <summary>Nothing to start: events are recorded as they are enqueued.</summary>
        public void StartProcessor()
        {
        }

        public void EnqueueEvent(Analytics analytics)
        {
            Events.Enqueue(analytics);
        }
    }
}
