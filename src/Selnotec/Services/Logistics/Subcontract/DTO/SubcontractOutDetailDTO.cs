/*
 * Describes one product line of a subcontract outbound form and its counts and prices. Counts are
 * whole-unit ints and prices are decimals. CreateTime and UpdateTime are plain DateTime, so an
 * unset stamp reads as DateTime.MinValue rather than null.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委托加工出库单明细
    /// </summary>
    public class SubcontractOutDetailDTO
    {
        public string Id { get; set; }
        public string SubcontractOutFormId { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string Size { get; set; }
        public string Unit { get; set; }
        public string LocationNo { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public int InStoreQuantity { get; set; }
        public int InStoreBroken { get; set; }
        public int LossQuantity { get; set; }
        public decimal SingleLossDeductPrice { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
