/*
 * Holds one supplier invoice with its money, tax and rate, together with its sub-invoices.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 供应商发票
    /// </summary>
    public class InvoiceInfo
    {
        public int SerialNo { get; set; }

        public int SupplierID { get; set; }

        public decimal ShouldMoney { get; set; }

        public decimal ShouldTax { get; set; }

        public decimal InTaxRate { get; set; }

        public string Recorder { get; set; }

        /// <summary>
        /// Not created here, so it is null until a list is assigned.
        /// </summary>
        public IList<InvoiceSub> SubList { get; set; }
    }
}
