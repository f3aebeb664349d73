/*
 * Carries a replacement order built from an after-sales application. It holds the order it
 * replaces, receipt, return way, money amounts, payment and cash-on-delivery types, delivery,
 * operator, lines and suits.
 */
using System.Collections.Generic;
using Selnotec.Services.Common.DTO;

namespace Selnotec.Services.Order.DTO
{
    /// <summary>
    /// A replacement order created from an after-sales application.
    /// </summary>
    public class SwapOrderDTO
    {
        public string Id { get; set; }

        public string OriginalOrderId { get; set; }

        public string ReceiptId { get; set; }

        public int ReturnWay { get; set; }

        public decimal GoodsSum { get; set; }

        public decimal Freight { get; set; }

        public decimal DiscountSum { get; set; }

        /// <summary>
        /// TotalSum is stored as given; this type does not compute it from GoodsSum, Freight,
        /// DiscountSum or PromotionCarriedForward.
        /// </summary>
        public decimal TotalSum { get; set; }

        public decimal PromotionCarriedForward { get; set; }

        public string PaymentTypeId { get; set; }

        public string CODTypeId { get; set; }

        public DeliveryInfoDTO DeliveryInfo { get; set; }

        public OperatorDTO Operator { get; set; }

        /// <summary>
        /// Items and Suits have no initializer, so each stays null until set.
        /// </summary>
        public List<AfterSalesOrderItemDTO> Items { get; set; }

        public List<CustomSuitDTO> Suits { get; set; }
    }
}
