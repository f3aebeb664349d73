/*
 * Describes one issued batch of gift cards as plain settable properties: amounts, card count,
 * validity window, user type, accounting and department, and the same four flags that
 * GiftCardInfoModel carries for each card.
 */
using System;

namespace Selnotec.ERP.Model.Mail
{
    /// <summary>
    /// A batch of gift cards (GiftCardBatch).
    /// </summary>
    public class GiftCardBatch
    {
        /// <summary>
        /// Two separate identifiers: BatchID is an int and CardBatchID is a string, and nothing
        /// here ties one to the other.
        /// </summary>
        public int BatchID { get; set; }

        public string CardBatchID { get; set; }

        public DateTime BatchDate { get; set; }

        public decimal CardSum { get; set; }

        public int CardNumber { get; set; }

        public int CardType { get; set; }

        /// <summary>
        /// BeginTime and EndTime are not nullable, so a window that was never set reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public decimal NeedSum { get; set; }

        public int UserType { get; set; }

        public bool IsMulti { get; set; }

        public bool CommonCardSign { get; set; }

        public bool AllowExp { get; set; }

        public bool AllowSpe { get; set; }

        public bool AllowTrans { get; set; }

        public int Accounting { get; set; }

        public string DeptNO { get; set; }

        public bool NeedCommission { get; set; }

        public string Applicant { get; set; }

        public string Remarks { get; set; }

        public DateTime CreateTime { get; set; }

        public string CreatePerson { get; set; }

        public string Memo { get; set; }
    }
}
