/*
 * Carries one received mail with its addresses, subject, body and status, and the times and people
 * involved in handling it.
 */
using System;

namespace Selnotec.ERP.Model.Mail
{
    /// <summary>
    /// A received customer mail (MailReceive).
    /// </summary>
    public class MailReceive
    {
        public int MailID { get; set; }

        public string MailTo { get; set; }

        public string MaiFrom { get; set; }

        public string Subject { get; set; }

        public DateTime SendDate { get; set; }

        public string BodyText { get; set; }

        public int MailStatus { get; set; }

        public int BackSign { get; set; }

        public int BackNumber { get; set; }

        /// <summary>
        /// BackTime, AllocateTime, DeleteTime, ForeverDeleteTime and HandledTime are all
        /// non-nullable, so none of them can be null; one that was never assigned reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime BackTime { get; set; }

        public DateTime AllocateTime { get; set; }

        public DateTime DeleteTime { get; set; }

        public DateTime ForeverDeleteTime { get; set; }

        public DateTime HandledTime { get; set; }

        public string HandledPerson { get; set; }

        public string HandledPersonName { get; set; }

        public DateTime CreateTime { get; set; }

        public string CreatePerson { get; set; }
    }
}
