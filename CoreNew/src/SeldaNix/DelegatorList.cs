using System.Collections.Generic;
using Infrastructure.Model;

namespace CoreNew.SeldaNix
{
    /// <summary>
    /// The delegators the signed-in user may schedule for; starts empty.
    /// </summary>
    public class DelegatorList
    {
        public List<DelegatorInfo> Delegators { get; set; } = new List<DelegatorInfo>();
    }
}
