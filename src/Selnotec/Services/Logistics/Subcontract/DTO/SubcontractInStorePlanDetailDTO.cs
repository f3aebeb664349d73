/*
 * Holds one line of a subcontract in-store plan: the source and stored product, colour type,
 * planned amount, stored good and broken counts, an UnStoreQuantity count and the unit price, with
 * audit fields.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委托加工入库计划明细
    /// </summary>
    public class SubcontractInStorePlanDetailDTO
    {
        public string Id { get; set; }
        public string SubcontractInStorePlanId { get; set; }
        public string WarehouseId { get; set; }
        public string OutProductId { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string Size { get; set; }
        public string Unit { get; set; }
        public string ColorType { get; set; }
        public int Amount { get; set; }
        public int InStoreQuantity { get; set; }
        public int InStoreBroken { get; set; }
        /// <summary>
        /// Stored as given; nothing here computes it from Amount and the two stored counts.
        /// </summary>
        public int UnStoreQuantity { get; set; }
        public decimal SingleSubcontractPrice { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
