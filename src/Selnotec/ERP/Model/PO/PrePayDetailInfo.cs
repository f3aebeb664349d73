/*
 * Holds one prepayment of a contract, with both a ContractInfo reference and a ContractNo string,
 * the cheque serial number and the approval details.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同预付款明细
    /// </summary>
    public class PrePayDetailInfo
    {
        public int PrePayDetailId { get; set; }

        /// <summary>
        /// Contract and ContractNo are separate properties; setting one does not fill the other.
        /// </summary>
        public ContractInfo Contract { get; set; }

        public string ContractNo { get; set; }

        public short Type { get; set; }

        public decimal Money { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }

        public int ChequeSerialNO { get; set; }

        public string Remarks { get; set; }

        /// <summary>
        /// Status and StatusName are both strings and are stored independently of each other.
        /// </summary>
        public string Status { get; set; }

        public string StatusName { get; set; }

        public string ApproveBy { get; set; }

        public DateTime ApproveTime { get; set; }

        public decimal AssureMoney { get; set; }

        public DateTime PayVerifyTime { get; set; }
    }
}
