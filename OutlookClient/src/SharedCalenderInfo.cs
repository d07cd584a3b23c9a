/*
 * Describes one shared calendar: its Outlook folder and store IDs, delegate and delegator details,
 * provider details, and whether items may be created in it. Update copies the identifiers from a
 * folder. SetAliases stores the owner aliases that are later passed to the delegate handler.
 */
using Microsoft.Office.Interop.Outlook;

namespace OutlookClient
{
    public class SharedCalenderInfo
    {
        public string[] Aliases;
        public NameSpace NameSpace { get; set; }
        public string DisplayName { get; set; }
        public string FolderId { get; set; }
        public string StoreId { get; set; }

        public string DelegateID { get; set; }
        public string DelegatorID { get; set; }
        public string DelegatorEmail { get; set; }
        public string DelegatorFirstName { get; set; }
        public string DelegatorLastName { get; set; }
        public string PrimarySMTPAddress { get; set; }

        public string ProviderName { get; set; }
        public string ProviderID { get; set; }
        public string ProviderGuid { get; set; }
        public string ProviderRemoteName { get; set; }
        public string ProviderLocalName { get; set; }
        public bool IsCreatePermission { get; set; }

        /// <summary>
        /// Copies the folder's name, entry ID and store ID in that order. Returns false if any read
        /// throws, and fields assigned before the failure keep their new values.
        /// </summary>
        public bool Update(Folder folder)
        {
            try
            {
                DisplayName = folder.Name;
                FolderId = folder.EntryID;
                StoreId = folder.StoreID;
                return true;
            }
            catch
            { return false;  }
        }

        /// <summary>
        /// Stores the caller's array reference as it is, so passing null leaves Aliases null.
        /// </summary>
        public void SetAliases(string[] aliases)
        {
            try
            {
               Aliases = aliases;
            }
            catch
            {    }
        }
        /// <summary>
        /// Wraps the single alias in a one-element array, so a null alias gives an array holding
        /// null, not a null Aliases.
        /// </summary>
        public void SetAliases(string alias)
        {
            try
            {
                Aliases = new[] {alias};
            }
            catch
            {   }
        }
    }
}
