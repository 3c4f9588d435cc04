/*
 * Carries a recipient, keyword text and a begin/end time pair as public mutable fields with no
 * behaviour.
 */
using System;

namespace SMSBackup.Core
{
    public class SMSFilter
    {
        public Recipient Recipient;
        public string KeyWords;
        public DateTime BeginTime;
        public DateTime EndTime;
    }
}
