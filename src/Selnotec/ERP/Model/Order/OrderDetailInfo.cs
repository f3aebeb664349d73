/*
 * Holds one order line: product, size, amounts, prices, suit membership, and per-line points and
 * promotions. The constructor fills the identity, quantity, price and flag fields, and every other
 * field stays at its default until it is set.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// One line of an order.
    /// </summary>
    public class OrderDetailInfo
    {
        /// <summary>
        /// The order is the one the line belongs to; the line keeps no reference to it.
        /// </summary>
        public OrderDetailInfo(OrderInfo order, long lineId, string productCode, string productName, string unit,
            int orderAmount, decimal sellPrice, decimal discount, string size,
            bool isSpecial, bool isLargess, bool isShortInSize)
        {
            LineId = lineId;
            ProductCode = productCode;
            ProductName = productName;
            Unit = unit;
            OrderAmount = orderAmount;
            SellPrice = sellPrice;
            Discount = discount;
            Size = size;
            IsSpecial = isSpecial;
            IsLargess = isLargess;
            IsShortInSize = isShortInSize;
        }

        public long LineId { get; set; }

        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public string Unit { get; set; }

        public string Size { get; set; }

        public int OrderAmount { get; set; }

        /// <summary>
        /// DistributeAmount is not set by the constructor and starts at 0, kept separately from
        /// OrderAmount.
        /// </summary>
        public int DistributeAmount { get; set; }

        /// <summary>
        /// SellPrice and Discount are stored as given; this class computes no line total from them.
        /// </summary>
        public decimal SellPrice { get; set; }

        public decimal Discount { get; set; }

        /// <summary>
        /// SuitCode and SuitSerial are not set by the constructor, so SuitCode starts null and
        /// SuitSerial starts at 0 until they are assigned.
        /// </summary>
        public string SuitCode { get; set; }

        public int SuitSerial { get; set; }

        public decimal CiXiu { get; set; }

        public decimal ZhiBan { get; set; }

        public bool IsSpecial { get; set; }

        public bool IsLargess { get; set; }

        public bool IsShortInSize { get; set; }

        /// <summary>
        /// Points and PresentPoint also start at 0, because the constructor does not set them.
        /// </summary>
        public int Points { get; set; }

        public int PresentPoint { get; set; }

        /// <summary>
        /// The constructor does not create this list, so it is null until a list is assigned; check
        /// it before adding to it.
        /// </summary>
        public List<PromotionInfo> Promotions { get; set; }
    }
}
