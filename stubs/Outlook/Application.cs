// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Outlook is the host
// program and is not rebuilt. Plain classes with only the members the project calls; no COM.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The Outlook application the add-in runs in.</summary>
    public class Application
    {
        private readonly Dictionary<string, NameSpace> namespaces = new Dictionary<string, NameSpace>();

        /// <summary>Gives the session namespace of the given type, such as "MAPI".</summary>
        public NameSpace GetNamespace(string type)
        {
            if (!namespaces.TryGetValue(type, out NameSpace ns))
            {
                ns = new NameSpace { Type = type };
                namespaces[type] = ns;
            }
            return ns;
        }
    }

    /// <summary>The session's namespace: the signed-in mailbox and its folders.</summary>
    public class NameSpace
    {
        public string Type { get; set; }
        public string ExchangeMailboxServerName { get; set; } = string.Empty;
        public string ExchangeMailboxServerVersion { get; set; } = string.Empty;
    }
}
