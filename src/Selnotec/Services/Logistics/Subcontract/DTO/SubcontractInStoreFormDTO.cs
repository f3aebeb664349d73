/*
 * Holds the head of a subcontract in-store form, tied by string ids to the out-of-store form, the
 * in-store plan and the contract. It carries warehouse, supplier, a string status, stored good and
 * broken counts, total amount and price, and who stored, created and updated the form.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委托加工入库单
    /// </summary>
    public class SubcontractInStoreFormDTO
    {
        public string Id { get; set; }
        public string SubcontractOutFormId { get; set; }
        public string SubcontractInStorePlanId { get; set; }
        public string WarehouseId { get; set; }
        public string ContractId { get; set; }
        public int SupplierId { get; set; }
        public string SupplierName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Free text here, not an enum, so its values are not limited by this class.
        /// </summary>
        public string Status { get; set; }
        public string InStoreBy { get; set; }
        public DateTime InStoreTime { get; set; }
        public int InStoreQuantity { get; set; }
        public int InStoreBroken { get; set; }
        public int TotalAmount { get; set; }
        public decimal TotalSubcontractPrice { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
