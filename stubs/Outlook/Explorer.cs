// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Outlook is the host
// program and is not rebuilt. The main window as plain properties and C# events; no COM.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();

    /// <summary>The explorer events; Close is reached through this interface, as in Outlook its name is also a method.</summary>
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    /// <summary>Outlook's main window: the open folder and its view.</summary>
    public class Explorer : ExplorerEvents_10_Event
    {
        private Folder currentFolder;

        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;

        /// <summary>Never raised: the stand-in's window is not closed.</summary>
        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { }
            remove { }
        }

        public NameSpace Session { get; set; }

        /// <summary>The open folder; setting it switches folders and raises FolderSwitch.</summary>
        public Folder CurrentFolder
        {
            get => currentFolder;
            set { currentFolder = value; FolderSwitch?.Invoke(); }
        }

        /// <summary>The folder's view, such as a <see cref="CalendarView"/>.</summary>
        public object CurrentView { get; set; }
    }

    /// <summary>A calendar view and the time range selected in it.</summary>
    public class CalendarView
    {
        public DateTime SelectedStartTime { get; set; }
        public DateTime SelectedEndTime { get; set; }
        public OlCalendarViewMode CalendarViewMode { get; set; }
    }
}
