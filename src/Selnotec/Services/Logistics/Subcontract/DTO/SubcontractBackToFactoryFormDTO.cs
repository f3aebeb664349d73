/*
 * Holds the head of a subcontract back-to-factory form: warehouse, supplier, a string status,
 * quantity totals and total price. It also records who made, audited, rejected, released and last
 * updated the form, each with a time.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委托加工返厂单
    /// </summary>
    public class SubcontractBackToFactoryFormDTO
    {
        public string Id { get; set; }
        public string WarehouseId { get; set; }
        public int SupplierId { get; set; }
        public string SupplierName { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// BackQuantity, BackBroken and TotalAmount are stored values; this class does not sum them
        /// from detail lines.
        /// </summary>
        public int BackQuantity { get; set; }
        public int BackBroken { get; set; }
        public int TotalAmount { get; set; }
        public decimal TotalSubcontractPrice { get; set; }
        public string MakeBy { get; set; }
        public DateTime MakeTime { get; set; }
        public string AuditingBy { get; set; }
        public DateTime AudtingTime { get; set; }
        public string RejectBy { get; set; }
        public DateTime RejectTime { get; set; }
        public string OutStoreBy { get; set; }
        public DateTime OutStoreTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
