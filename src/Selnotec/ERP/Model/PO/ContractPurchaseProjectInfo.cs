/*
 * Holds one product line of a contract's purchase list or purchase plan, with a back reference to
 * its ContractInfo.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同采购列表（及采购计划）的一行
    /// </summary>
    public class ContractPurchaseProjectInfo
    {
        public int ID { get; set; }

        public ContractInfo Contract { get; set; }

        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public string Code { get; set; }

        public string Size { get; set; }

        public decimal UnitPrice { get; set; }

        public int Amount { get; set; }

        public DateTime ArriveTime { get; set; }

        /// <summary>
        /// ArrivedAmount, OnRoadAmount, ShowAmount and RemainAmount are stored counts; nothing here
        /// derives them from Amount.
        /// </summary>
        public int ArrivedAmount { get; set; }

        public int OnRoadAmount { get; set; }

        public int ShowAmount { get; set; }

        public int RemainAmount { get; set; }
    }
}
