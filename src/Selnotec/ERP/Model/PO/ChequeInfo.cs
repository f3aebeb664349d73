/*
 * Records one payment made on a contract, referencing the ContractInfo and a DictInfo pay mode.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同付款记录
    /// </summary>
    public class ChequeInfo
    {
        public int SerialNo { get; set; }

        public ContractInfo Contract { get; set; }

        public DictInfo Paymode { get; set; }

        public string ChequeNo { get; set; }

        public DateTime ChequeDate { get; set; }

        /// <summary>
        /// ShouldMoney and RealMoney are stored apart; no difference between them is computed here.
        /// </summary>
        public decimal ShouldMoney { get; set; }

        public decimal RealMoney { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }
    }
}
