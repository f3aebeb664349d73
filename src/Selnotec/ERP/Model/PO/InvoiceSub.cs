/*
 * Holds one sub-invoice with its number, date, money, tax and used money.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 发票的一张子票
    /// </summary>
    public class InvoiceSub
    {
        public int SubNo { get; set; }

        public string InvoiceNo { get; set; }

        public DateTime InvoiceDate { get; set; }

        public decimal RealMoney { get; set; }

        public decimal RealTax { get; set; }

        /// <summary>
        /// UseMoney is stored apart from RealMoney.
        /// </summary>
        public decimal UseMoney { get; set; }
    }
}
