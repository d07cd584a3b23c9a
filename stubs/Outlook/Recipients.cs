// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Outlook is the host
// program and is not rebuilt. Recipients and address entries as plain objects; no COM.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The attendees of an item.</summary>
    public class Recipients : StandInCollection<Recipient>
    {
    }

    /// <summary>
    /// A name to be resolved; the stand-in has no address book, so only an e-mail address
    /// resolves, to a one-off SMTP entry.
    /// </summary>
    public class Recipient
    {
        internal Recipient(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool Resolved { get; private set; }
        public AddressEntry AddressEntry { get; private set; }
        public string Address => AddressEntry?.Address;

        public bool Resolve()
        {
            AddressEntry = Name != null && Name.Contains("@")
                ? new AddressEntry { Name = Name, Address = Name, AddressEntryUserType = OlAddressEntryUserType.olSmtpAddressEntry }
                : null;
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

        /// <summary>The members of a local distribution list; null for any other entry.</summary>
        public AddressEntries Members { get; set; }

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

        private readonly AddressEntries members = new AddressEntries();

        public AddressEntries GetExchangeDistributionListMembers() => members;
    }

    public class AddressEntries : StandInCollection<AddressEntry>
    {
    }
}
