/*
 * Holds one log entry of a contract, linked by the ContractCode string rather than by a
 * ContractInfo reference.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同日志
    /// </summary>
    public class ContractLogInfo
    {
        public int LogId { get; set; }

        public string ContractCode { get; set; }

        public string Oper { get; set; }

        public string Desp { get; set; }

        public DateTime LogTime { get; set; }
    }
}
