/*
 * Plain data classes: DelegatorInfo pairs an active flag with a Delegator that holds id, name,
 * email and url fields.
 */
using System;

namespace Infrastructure.Model
{
    public class Delegator
    {
        public int id { get; set; }
        public String firstName { get; set; }
        public String lastName { get; set; }
        public String emailId { get; set; }
        public String url { get; set; }
    }

    public class DelegatorInfo
    {
        public bool active { get; set; }
        public Delegator delegator { get; set; }
    }
}
