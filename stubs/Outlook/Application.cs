// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Outlook is the host
// program and is not rebuilt. Plain classes with only the members the project calls; no COM.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The Outlook application the add-in runs in.</summary>
    public class Application
    {
        private readonly Dictionary<string, NameSpace> namespaces = new Dictionary<string, NameSpace>();
        private Explorer explorer;

        /// <summary>Outlook's version, "major.minor.build.revision".</summary>
        public string Version { get; set; } = "16.0.0.0";

        /// <summary>The MAPI session.</summary>
        public NameSpace Session => GetNamespace("MAPI");

        /// <summary>The open item windows; NewInspector is raised when an item is displayed.</summary>
        public Inspectors Inspectors { get; } = new Inspectors();

        /// <summary>The main window, made on first use.</summary>
        public Explorer ActiveExplorer()
        {
            return explorer ?? (explorer = new Explorer { Session = Session });
        }

        /// <summary>Creates an unsaved appointment in the default calendar (the only item type used).</summary>
        public dynamic CreateItem(OlItemType ItemType)
        {
            if (ItemType != OlItemType.olAppointmentItem)
                throw new NotSupportedException("The Outlook stand-in creates appointments only.");
            return new AppointmentItem { Application = this, Parent = Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar) };
        }

        /// <summary>Gives the session namespace of the given type, such as "MAPI".</summary>
        public NameSpace GetNamespace(string type)
        {
            if (!namespaces.TryGetValue(type, out NameSpace ns))
            {
                ns = new NameSpace { Application = this };
                namespaces[type] = ns;
            }
            return ns;
        }
    }

    /// <summary>The session's namespace: the signed-in mailbox and its folders.</summary>
    public class NameSpace
    {
        private readonly Dictionary<OlDefaultFolders, Folder> defaultFolders = new Dictionary<OlDefaultFolders, Folder>();

        public Application Application { get; set; }
        public string ExchangeMailboxServerName { get; set; } = string.Empty;
        public string ExchangeMailboxServerVersion { get; set; } = string.Empty;

        public Recipient CreateRecipient(string RecipientName)
        {
            return new Recipient(RecipientName);
        }

        /// <summary>The user's own folder of the given kind, made on first use.</summary>
        public Folder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (!defaultFolders.TryGetValue(FolderType, out Folder folder))
            {
                folder = new Folder { Application = Application, Name = "Calendar", DefaultItemType = OlItemType.olAppointmentItem };
                defaultFolders[FolderType] = folder;
            }
            return folder;
        }
    }
}
