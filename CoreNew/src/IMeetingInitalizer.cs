using System.Collections.Generic;
using CoreNew.SeldaNix.Models;

namespace CoreNew
{
    public interface IMeetingInitalizer
    {
        /// <summary>
        /// A copy of the fetched values, keyed by user or delegator id.
        /// </summary>
        Dictionary<string, SeldaNixUserInitializers> GetUserValues();
        bool FetchDefaultEndPoint(string userid);
    }
}
