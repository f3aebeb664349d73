/*
 * Gathers the filters for looking up subcontract outbound forms. Unlike SubcontractOutFormDTO, it
 * filters by ContractCode and OutHouseId rather than by ContractId and OutWarehouseId.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract
{
    /// <summary>
    /// 委托加工出库单查询条件
    /// </summary>
    public class SubcontractOutFormQueryCriteria
    {
        public string Id { get; set; }
        public string ContractCode { get; set; }
        public string OutHouseId { get; set; }
        public string SupplierId { get; set; }
        public string Status { get; set; }
        public string QueryTimeColumnName { get; set; }
        /// <summary>
        /// Both bounds are nullable, so either end of the time range can be left unset.
        /// </summary>
        public DateTime? BeginTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}
