/*
 * Records one payment against a settlement term, referencing the ContractTermDetailInfo, plus the
 * pay mode and invoice type as DictInfo.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同条款付款记录
    /// </summary>
    public class ContractTermGatheringInfo
    {
        public ContractTermDetailInfo Term { get; set; }

        public DictInfo PayMode { get; set; }

        public DictInfo InvoiceType { get; set; }

        public string InvoiceNo { get; set; }

        public decimal AlreadyMoney { get; set; }

        /// <summary>
        /// ThisMoney and AlreadyMoney are stored values; no sum of them is checked here.
        /// </summary>
        public decimal ThisMoney { get; set; }

        public int ChequeSerialNo { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }

        public string Comments { get; set; }
    }
}
