/*
 * Holds the head of a subcontract in-store plan tied to an out-of-store form and a contract:
 * warehouse, supplier and a string status. It records who made, audited, rejected (with a reason)
 * and confirmed the plan, each with a time, and totals for amount, stored, broken and lost counts,
 * subcontract price and unit price.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委托加工入库计划
    /// </summary>
    public class SubcontractInStorePlanDTO
    {
        public string Id { get; set; }
        public string SubcontractOutFormId { get; set; }
        public string ContractId { get; set; }
        public string WarehouseId { get; set; }
        public int SupplierId { get; set; }
        public string SupplierName { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string MakeBy { get; set; }
        public DateTime MakeTime { get; set; }
        public string AuditingBy { get; set; }
        public DateTime AudtingTime { get; set; }
        public string RejectBy { get; set; }
        public DateTime RejectTime { get; set; }
        public string RejectReason { get; set; }
        public string ConfirmBy { get; set; }
        public DateTime ConfirmTime { get; set; }
        /// <summary>
        /// These totals are stored values; this class does not derive them from the plan's detail
        /// lines.
        /// </summary>
        public int TotalAmount { get; set; }
        public int InStoreQuantity { get; set; }
        public int InStoreBroken { get; set; }
        public int LossQuantity { get; set; }
        public decimal TotalSubcontractPrice { get; set; }
        public decimal TotalUnitPrice { get; set; }
        public string UpdateBy { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
