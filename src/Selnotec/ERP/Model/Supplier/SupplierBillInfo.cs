/*
 * Holds one supplier bill for freight or a deduction, with its amount, weight, recorder, related
 * bill and settlement data.
 */
using System;

namespace Selnotec.ERP.Model.Supplier
{
    /// <summary>
    /// 供应商单据（运费、扣款）
    /// </summary>
    public class SupplierBillInfo
    {
        public int BillId { get; set; }

        public int SupplierId { get; set; }

        /// <summary>
        /// BillType and State are numeric codes, while BillType2 and State2 are separate strings
        /// that nothing here derives from them.
        /// </summary>
        public short BillType { get; set; }

        public string BillType2 { get; set; }

        public decimal BillSum { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }

        public string RelateBillId { get; set; }

        public decimal Weight { get; set; }

        public int State { get; set; }

        public string State2 { get; set; }

        /// <summary>
        /// Nullable, unlike RecordTime, so it may hold no value.
        /// </summary>
        public DateTime? BalanceTime { get; set; }

        public string BalanceContractCode { get; set; }

        public int PayInfoSerialNo { get; set; }
    }
}
