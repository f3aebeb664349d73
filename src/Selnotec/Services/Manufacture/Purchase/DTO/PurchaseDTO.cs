/*
 * Carries a purchase order's summary: supplier, boxes and total quantity, warehouse, status,
 * creator, arrival confirmation, remark, contract and factory.
 */
using System;

namespace Selnotec.Services.Manufacture.Purchase.DTO
{
    /// <summary>
    /// 采购单
    /// </summary>
    public class PurchaseDTO
    {
        public string PurchaseCode { get; set; }

        public string SupplierName { get; set; }

        public int Boxs { get; set; }

        public int TotalQuantity { get; set; }

        public string HouseInCode { get; set; }

        public string PurchaseStatus { get; set; }

        public string CreateBy { get; set; }

        public DateTime CreateTime { get; set; }

        public string ArriveConfirmRecoder { get; set; }

        /// <summary>
        /// ArriveConfirmTime is a non-nullable DateTime, so an unset confirmation time reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime ArriveConfirmTime { get; set; }

        public string ArriveConfirmComment { get; set; }

        public string Remark { get; set; }

        public string ContractCode { get; set; }

        public string FactoryName { get; set; }
    }
}
