/*
 * Holds one settlement term of a contract: its due date and money, the money already paid, the
 * gathering flag, the pay-info serial number, and its recording and ratification.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同结算条款明细
    /// </summary>
    public class ContractTermDetailInfo
    {
        public int SerialNo { get; set; }

        public ContractInfo Contract { get; set; }

        public DictInfo Term { get; set; }

        public DateTime ShouldPayDate { get; set; }

        public decimal ShouldMoney { get; set; }

        /// <summary>
        /// AlreadyMoney is stored apart from ShouldMoney; nothing here limits it to the amount due.
        /// </summary>
        public decimal AlreadyMoney { get; set; }

        public short GatheringFlag { get; set; }

        public bool IsMinus { get; set; }

        public int PayInfoSerialNo { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }

        public string Ratifier { get; set; }

        public DateTime? RatifyTime { get; set; }

        public short RatifyFlag { get; set; }

        /// <summary>
        /// 审核状态，即 RatifyFlag
        /// </summary>
        public EnumRatifyFlag RatifyEnum
        {
            // The cast does not check the value: 0 gives EnumRatifyFlag.UnRatify, any other number
            // gives an enum value with no name, and no exception is thrown.
            get { return (EnumRatifyFlag)RatifyFlag; }
        }

        public string Comments { get; set; }
    }
}
