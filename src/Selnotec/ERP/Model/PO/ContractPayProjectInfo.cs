/*
 * Holds one scheduled payment of a contract: due date, rate, amount, who recorded and ratified it,
 * and its type and mode ids.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同付款计划
    /// </summary>
    public class ContractPayProjectInfo
    {
        public DateTime ShouldPayDate { get; set; }

        public decimal ShouldPayRate { get; set; }

        public decimal ShouldPayMoney { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }

        public string Ratifier { get; set; }

        /// <summary>
        /// This is nullable, unlike RecordTime, so an entry can exist without a ratify time.
        /// </summary>
        public DateTime? RatifyTime { get; set; }

        public string Comments { get; set; }

        public int PayTypeId { get; set; }

        public int PayAfterDays { get; set; }

        public int PayModeId { get; set; }
    }
}
