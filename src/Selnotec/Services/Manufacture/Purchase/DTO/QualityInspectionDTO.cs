/*
 * Carries a quality inspection report for a purchase order. It holds the checker, the arrival,
 * check and Quality counts with a decimal rate, a suggestion id, and lists of per-product details
 * and problems.
 */
using System.Collections.Generic;
using Selnotec.Services.Products.DTO;

namespace Selnotec.Services.Manufacture.Purchase.DTO
{
    /// <summary>
    /// 质检报告单
    /// </summary>
    public class QualityInspectionDTO
    {
        public int InspectionId { get; set; }

        public string PurchaseOrderId { get; set; }

        /// <summary>
        /// 报告单头只保存第一个系列
        /// </summary>
        public IList<ProductSerialDTO> ProductSerial { get; set; }

        public string Checker { get; set; }

        public int ArriveNumber { get; set; }

        public int CheckNumber { get; set; }

        public int Quality { get; set; }

        public decimal QualityRate { get; set; }

        public int SuggestionId { get; set; }

        /// <summary>
        /// These lists have no initializer, so each stays null until assigned, unlike
        /// ProductSerialDTO.Properties.
        /// </summary>
        public IList<QualityInspectionDetailDTO> ProductDetails { get; set; }

        public IList<QualityProblemDTO> Problems { get; set; }
    }
}
