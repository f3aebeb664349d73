/*
 * Gathers the filters for looking up subcontract return-to-factory forms.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract
{
    /// <summary>
    /// 委托返厂单查询条件
    /// </summary>
    public class SubcontractBackToFactoryQueryCriteria
    {
        public string Id { get; set; }
        public string SupplierId { get; set; }
        public string WarehouseId { get; set; }
        public string Status { get; set; }
        public string QueryTimeColumnName { get; set; }
        /// <summary>
        /// BeginTime and EndTime are nullable, so a missing bound stays null instead of
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? BeginTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}
