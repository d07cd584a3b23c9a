// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Outlook is the host
// program and is not rebuilt. Recipients and address entries as plain objects; no COM.
using System;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The attendees of an item.</summary>
    public class Recipients : StandInCollection<Recipient>
    {
        private readonly NameSpace session;

        internal Recipients(NameSpace session)
        {
            this.session = session;
        }

        /// <summary>Adds an attendee by name or address, resolved at once.</summary>
        public Recipient Add(string Name)
        {
            var recipient = new Recipient(Name, session);
            recipient.Resolve();
            Append(recipient);
            return recipient;
        }
    }

    /// <summary>
    /// A name to be resolved: first against the session's address book, else, when it is an
    /// e-mail address, to a one-off SMTP entry.
    /// </summary>
    public class Recipient
    {
        private readonly NameSpace session;

        internal Recipient(string name, NameSpace session)
        {
            Name = name;
            this.session = session;
        }

        public string Name { get; }
        public bool Resolved { get; private set; }
        public AddressEntry AddressEntry { get; private set; }
        public string Address => AddressEntry?.Address;

        public bool Resolve()
        {
            AddressEntry = session?.AddressBook.FirstOrDefault(entry =>
                    string.Equals(entry.Name, Name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(entry.Address, Name, StringComparison.OrdinalIgnoreCase))
                ?? (Name != null && Name.Contains("@")
                    ? new AddressEntry { Name = Name, Address = Name, AddressEntryUserType = OlAddressEntryUserType.olSmtpAddressEntry }
                    : null);
            Resolved = AddressEntry != null;
            return Resolved;
        }
    }

    /// <summary>An address book entry: a plain SMTP address, a contact, or an Exchange user or list.</summary>
    public class AddressEntry
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public OlAddressEntryUserType AddressEntryUserType { get; set; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();

        public ExchangeUser GetExchangeUser() => this as ExchangeUser;
        public ExchangeDistributionList GetExchangeDistributionList() => this as ExchangeDistributionList;
    }

    public class ExchangeUser : AddressEntry
    {
        public ExchangeUser()
        {
            AddressEntryUserType = OlAddressEntryUserType.olExchangeUserAddressEntry;
        }

        public string PrimarySmtpAddress { get; set; }
    }

    public class ExchangeDistributionList : AddressEntry
    {
        public ExchangeDistributionList()
        {
            AddressEntryUserType = OlAddressEntryUserType.olExchangeDistributionListAddressEntry;
        }

        public AddressEntries Members { get; } = new AddressEntries();

        public AddressEntries GetExchangeDistributionListMembers() => Members;
    }

    public class AddressEntries : StandInCollection<AddressEntry>
    {
        /// <summary>Adds an entry (the stand-in's way to fill a list or the address book).</summary>
        public void Add(AddressEntry entry) => Append(entry);
    }
}
