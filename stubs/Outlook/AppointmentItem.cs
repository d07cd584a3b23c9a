// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Outlook is the host
// program and is not rebuilt. A calendar item as plain properties and C# events; no COM.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);

    /// <summary>The item events; Send is reached through this interface, as in Outlook its name is also a method.</summary>
    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_SendEventHandler Send;
    }

    /// <summary>
    /// An appointment or meeting. Body and RTFBody are one text: setting either one rewrites
    /// the other, as Outlook does.
    /// </summary>
    public class AppointmentItem : ItemEvents_10_Event
    {
        /// <summary>The MAPI property that tells whether the meeting was sent (PidLidFInvited).</summary>
        internal const string FInvited = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/8229000B";

        private string body = string.Empty;
        private byte[] rtfBody = Rtf.FromText(string.Empty);
        private string subject;
        private string location;
        private DateTime start;
        private DateTime end;
        private Inspector inspector;
        private RecurrencePattern recurrencePattern;
        private UserProperties userProperties;
        private Recipients recipients;

        public AppointmentItem()
        {
            PropertyAccessor.SetProperty(FInvited, false);
        }

        public event ItemEvents_10_WriteEventHandler Write;

        /// <summary>Never raised: nothing sends an item in the stand-in.</summary>
        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send
        {
            add { }
            remove { }
        }

        public Application Application { get; set; }

        /// <summary>The folder the item is in, or the series master for an occurrence.</summary>
        public dynamic Parent { get; set; }

        public string Subject { get => subject; set { subject = value; Saved = false; } }
        public string Location { get => location; set { location = value; Saved = false; } }
        public DateTime Start { get => start; set { start = value; Saved = false; } }
        public DateTime End { get => end; set { end = value; Saved = false; } }

        public string Body
        {
            get => body;
            set { body = value ?? string.Empty; rtfBody = Rtf.FromText(body); Saved = false; }
        }

        public byte[] RTFBody
        {
            get => rtfBody;
            set { rtfBody = value; body = Rtf.ToText(value); Saved = false; }
        }

        /// <summary>The zone of Start and End; by default this machine's own zone.</summary>
        public TimeZone StartTimeZone { get; set; } = new TimeZone { ID = TimeZoneInfo.Local.Id };

        /// <summary>Start (local time) in the appointment's zone.</summary>
        public DateTime StartInStartTimeZone => InZone(Start);

        /// <summary>End (local time) in the appointment's zone; the stand-in keeps one zone for both ends.</summary>
        public DateTime EndInEndTimeZone => InZone(End);

        public string Companies { get; set; }
        public OlBusyStatus BusyStatus { get; set; } = OlBusyStatus.olBusy;
        public OlMeetingStatus MeetingStatus { get; set; }
        public bool IsRecurring { get; set; }
        public OlRecurrenceState RecurrenceState { get; set; }
        public bool Saved { get; set; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
        public UserProperties UserProperties => userProperties ?? (userProperties = new UserProperties());
        public Recipients Recipients => recipients ?? (recipients = new Recipients());

        /// <summary>The item's window, made on first use and shown by Display.</summary>
        public Inspector GetInspector => inspector ?? (inspector = new Inspector { Application = Application, CurrentItem = this });

        /// <summary>The series pattern; asking for it makes the item a recurring series master.</summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            if (recurrencePattern == null)
            {
                recurrencePattern = new RecurrencePattern();
                IsRecurring = true;
                RecurrenceState = OlRecurrenceState.olApptMaster;
            }
            return recurrencePattern;
        }

        /// <summary>Opens the item's inspector (raising NewInspector once) and activates it.</summary>
        public void Display(object Modal = null)
        {
            Application?.Inspectors.Open(GetInspector);
            GetInspector.Activate();
        }

        /// <summary>Raises Write; unless a handler cancels, the item is saved into its folder.</summary>
        public void Save()
        {
            bool cancel = false;
            Write?.Invoke(ref cancel);
            if (cancel)
                return;
            Saved = true;
            Folder folder = Parent as Folder;
            if (folder != null && !folder.Items.Contains(this))
                folder.Items.Append(this);
        }

        private DateTime InZone(DateTime local)
        {
            return TimeZoneInfo.ConvertTime(local, TimeZoneInfo.Local, TimeZoneInfo.FindSystemTimeZoneById(StartTimeZone.ID));
        }
    }

    /// <summary>An Outlook time zone; ID is the system zone id.</summary>
    public class TimeZone
    {
        public string ID { get; set; }
    }

    /// <summary>The recurrence of a series; a new pattern repeats weekly with no end date.</summary>
    public class RecurrencePattern
    {
        public OlRecurrenceType RecurrenceType { get; set; } = OlRecurrenceType.olRecursWeekly;
        public int Interval { get; set; } = 1;
        public bool NoEndDate { get; set; } = true;
        public int Occurrences { get; set; }
        public OlDaysOfWeek DayOfWeekMask { get; set; }
        public int DayOfMonth { get; set; }
        public int MonthOfYear { get; set; }
        public int Instance { get; set; }
    }

    /// <summary>The custom fields of an item; names are matched without regard to case.</summary>
    public class UserProperties : StandInCollection<UserProperty>
    {
        /// <summary>Adds the field, or gives the existing one of that name.</summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            UserProperty prop = Find(Name);
            if (prop == null)
            {
                prop = new UserProperty(this) { Name = Name };
                Append(prop);
            }
            return prop;
        }

        public UserProperty Find(string Name, object Custom = null)
        {
            foreach (UserProperty prop in this)
            {
                if (string.Equals(prop.Name, Name, StringComparison.OrdinalIgnoreCase))
                    return prop;
            }
            return null;
        }

        protected override string NameOf(UserProperty item) => item.Name;
    }

    public class UserProperty
    {
        private readonly UserProperties parent;

        internal UserProperty(UserProperties parent)
        {
            this.parent = parent;
        }

        public string Name { get; set; }
        public object Value { get; set; }

        public void Delete()
        {
            parent.Remove(this);
        }
    }
}
