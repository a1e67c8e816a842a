using System;

namespace Bootstrap
{
    // One client address's record of wrong secure keys.
    public class RecordInfo
    {
        public string ClientAddress { get; set; }
        public DateTime Timestamp { get; set; }
        public int ErrorCount { get; set; }
    }
}
