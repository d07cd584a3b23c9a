// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Outlook is the host
// program and is not rebuilt. Item windows as plain properties and C# events; no COM.

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    /// <summary>The open item windows.</summary>
    public class Inspectors : StandInCollection<Inspector>
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        /// <summary>Opens the window unless it is open, raising NewInspector.</summary>
        internal void Open(Inspector inspector)
        {
            if (Contains(inspector))
                return;
            Append(inspector);
            NewInspector?.Invoke(inspector);
        }
    }

    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();

    /// <summary>The inspector events; both share their names with methods, so they are reached through this interface.</summary>
    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_CloseEventHandler Close;
    }

    /// <summary>The window of one item, with its Word editor over the item's body.</summary>
    public class Inspector : InspectorEvents_10_Event
    {
        private InspectorEvents_10_ActivateEventHandler activate;
        private InspectorEvents_10_CloseEventHandler close;
        private Word.Document wordEditor;

        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate
        {
            add { activate += value; }
            remove { activate -= value; }
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }

        public Application Application { get; set; }
        public dynamic CurrentItem { get; set; }

        /// <summary>A Word document whose text is the current item's Body.</summary>
        public Word.Document WordEditor
        {
            get
            {
                AppointmentItem item = CurrentItem as AppointmentItem;
                return wordEditor ?? (wordEditor = item == null ? null : new Word.Document(() => item.Body, text => item.Body = text));
            }
        }

        /// <summary>Brings the window to the front, raising Activate.</summary>
        public void Activate()
        {
            activate?.Invoke();
        }

        /// <summary>Closes the window, saving the item first for olSave, and raises Close.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave)
                (CurrentItem as AppointmentItem)?.Save();
            close?.Invoke();
            Application?.Inspectors.Remove(this);
        }
    }
}
