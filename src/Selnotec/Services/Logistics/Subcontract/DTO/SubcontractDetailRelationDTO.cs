/*
 * Links one subcontract in-store product to an out-of-store detail line through that line's id and
 * product. It carries the quantity, the in-store quantity, the unit price and audit fields.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委托加工入库商品与出库明细的对应关系
    /// </summary>
    public class SubcontractDetailRelationDTO
    {
        public string Id { get; set; }
        /// <summary>
        /// A string id; the related line is not held as an object reference.
        /// </summary>
        public string SubcontractOutDetailId { get; set; }
        public string OutProductId { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string Size { get; set; }
        public string Unit { get; set; }
        public string ColorType { get; set; }
        public int Quantity { get; set; }
        public int InStoreQuantity { get; set; }
        public decimal SingleSubcontractPrice { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
