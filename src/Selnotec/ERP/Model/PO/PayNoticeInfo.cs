/*
 * Holds one payment notice for a contract: supplier, tax rate, totals with and without tax,
 * assurance and prepay sums, print tracking, and three sign-offs, each kept as a person and a
 * time.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 付款通知单（PayInfo）
    /// </summary>
    public class PayNoticeInfo
    {
        public int Id { get; set; }

        public string ContractCode { get; set; }

        public int SupplierID { get; set; }

        public string SupplierName { get; set; }

        public decimal InTaxRate { get; set; }

        public decimal TotalSum { get; set; }

        /// <summary>
        /// Tax, TermMoneyWithTax and TermMoneyWithoutTax are stored figures; nothing here checks
        /// that they agree with InTaxRate.
        /// </summary>
        public decimal Tax { get; set; }

        public decimal TermMoneyWithTax { get; set; }

        public decimal TermMoneyWithoutTax { get; set; }

        public decimal AssureMoneySum { get; set; }

        public decimal PrePaySum { get; set; }

        public DateTime PrintFirstTime { get; set; }

        public DateTime PrintLastTime { get; set; }

        /// <summary>
        /// PrintCount and the two print times are plain fields; nothing here updates them together.
        /// </summary>
        public int PrintCount { get; set; }

        public string Printer { get; set; }

        public string Comments { get; set; }

        public string ConfirmBy { get; set; }

        public DateTime ConfirmTime { get; set; }

        public string InvoiceConfirmBy { get; set; }

        public DateTime InvoiceConfirmTime { get; set; }

        public string PayVerifyBy { get; set; }

        public DateTime PayVerifyTime { get; set; }

        public string StatusName { get; set; }
    }
}
