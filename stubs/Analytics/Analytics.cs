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

    /// <summary>The client: keeps the token manager it is given and records the events enqueued.</summary>
    public class IndigoAnalytics : IIndigoAnalytics
    {
        public IndigoAnalytics(ITokenManager tokenManager)
        {
            TokenManager = tokenManager;
        }

        public ITokenManager TokenManager { get; }
        public bool Started { get; private set; }

        /// <summary>The events enqueued so far, oldest first.</summary>
        public ConcurrentQueue<Analytics> Events { get; } = new ConcurrentQueue<Analytics>();

        public void StartProcessor()
        {
            Started = true;
        }

        public void EnqueueEvent(Analytics analytics)
        {
            Events.Enqueue(analytics);
        }
    }
}
