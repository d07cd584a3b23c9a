// Stand-in for the Mixpanel analytics client (namespace Mixpanel), not the real library: the
// service cannot be had here. Track records each event it is given instead of sending it.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Mixpanel
{
    /// <summary>The client events are tracked through; one per process.</summary>
    public class MixpanelClient
    {
        private static readonly MixpanelClient current = new MixpanelClient();

        public static MixpanelClient GetCurrentClient()
        {
            return current;
        }

        /// <summary>The events tracked so far, oldest first.</summary>
        public ConcurrentQueue<TrackingEvent> Tracked { get; } = new ConcurrentQueue<TrackingEvent>();

        public void Track(TrackingEvent trackingEvent)
        {
            Tracked.Enqueue(trackingEvent);
        }
    }

    /// <summary>A named event and its properties.</summary>
    public class TrackingEvent
    {
        public TrackingEvent(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; set; }
        public TrackingEventProperties Properties { get; set; }
    }

    /// <summary>An event's properties: the user it is tracked for, and any others by name. The project token is not kept, as nothing is sent.</summary>
    public class TrackingEventProperties
    {
        public TrackingEventProperties(string token)
        {
        }

        public string DistinctId { get; set; }
        public IDictionary<string, object> All { get; } = new Dictionary<string, object>();
    }
}
