/*
 * Holds one warehouse-receipt bill settled under a contract, with its tax, totals, store time and
 * payment due date.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同入库结算单据（Contract_Purchase）
    /// </summary>
    public class PurchaseBalanceDetailInfo
    {
        public string ContractCode { get; set; }

        public int SupplierID { get; set; }

        public string BillId { get; set; }

        public string RedBill { get; set; }

        public decimal InTaxRate { get; set; }

        public decimal Tax { get; set; }

        public decimal TotalSum { get; set; }

        public DateTime StoreTime { get; set; }

        /// <summary>
        /// ShouldPayTime is stored, not computed from StoreTime and PayAfterDays.
        /// </summary>
        public int PayAfterDays { get; set; }

        public DateTime ShouldPayTime { get; set; }

        public string Recorder { get; set; }
    }
}
