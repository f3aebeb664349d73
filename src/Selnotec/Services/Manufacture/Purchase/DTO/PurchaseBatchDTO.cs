/*
 * Carries one inbound batch of a purchase order.
 */
using System;

namespace Selnotec.Services.Manufacture.Purchase.DTO
{
    /// <summary>
    /// 采购单入库批次
    /// </summary>
    public class PurchaseBatchDTO
    {
        public string PurchaseBatchId { get; set; }

        public string PurchaseId { get; set; }

        public int Boxs { get; set; }

        /// <summary>
        /// StatusId and BatchProductTypeId each sit beside a matching text field. This type keeps
        /// the id and the text side by side without checking that they agree.
        /// </summary>
        public int StatusId { get; set; }

        public string Status { get; set; }

        public int BatchProductTypeId { get; set; }

        public string BatchProductType { get; set; }

        public string StaffName { get; set; }

        public string CreateBy { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
