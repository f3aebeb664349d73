/*
 * Holds the header of a subcontract outbound form. It carries the warehouses, contract and
 * supplier, a status, a stamp and time for each step (make, audit, out-store, reject, close), and
 * stored totals.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委托加工出库单
    /// </summary>
    public class SubcontractOutFormDTO
    {
        public string Id { get; set; }
        public string OutWarehouseId { get; set; }
        public string ContractId { get; set; }
        public string TransferWarehouseId { get; set; }
        public string SupplierId { get; set; }
        public string SupplierName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Status is held as a string; nothing in this type ties it to SubcontractOutFormStatus.
        /// </summary>
        public string Status { get; set; }
        public string MakeBy { get; set; }
        /// <summary>
        /// Every time here is a non-nullable DateTime, so a step not yet taken, such as a reject,
        /// reads as DateTime.MinValue.
        /// </summary>
        public DateTime MakeTime { get; set; }
        public string AuditingBy { get; set; }
        public DateTime AudtingTime { get; set; }
        public string OutStoreBy { get; set; }
        public DateTime OutStoreTime { get; set; }
        public string RejectBy { get; set; }
        public DateTime RejectTime { get; set; }
        public string RejectReason { get; set; }
        public string CloseBy { get; set; }
        public DateTime CloseTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime UpdateTime { get; set; }
        /// <summary>
        /// The totals are plain stored values; nothing in this type derives them from
        /// SubcontractOutDetailDTO lines.
        /// </summary>
        public int TotalOutQuantity { get; set; }
        public decimal TotalOutPrice { get; set; }
        public decimal TotalSubcontractPrice { get; set; }
        public int TotalLossQuantity { get; set; }
        public int TotalInQuantity { get; set; }
        public int TotalInBroken { get; set; }
        public decimal TotalLossDeduct { get; set; }
    }
}
