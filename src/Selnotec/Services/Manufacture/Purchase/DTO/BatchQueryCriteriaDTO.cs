/*
 * Gathers the filters for looking up purchase batches by purchase, supplier, transfer warehouse,
 * warehouses and a time range.
 */
using System;

namespace Selnotec.Services.Manufacture.Purchase.DTO
{
    /// <summary>
    /// 采购单查询条件
    /// </summary>
    public class BatchQueryCriteriaDTO
    {
        public string PurchaseId { get; set; }

        public string SupplierId { get; set; }

        public string TransferHouseId { get; set; }

        /// <summary>
        /// 仓库编号，多个以逗号分隔
        /// </summary>
        public string HouseId { get; set; }

        /// <summary>
        /// A null bound stays null, which keeps it distinct from DateTime.MinValue.
        /// </summary>
        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }
    }
}
