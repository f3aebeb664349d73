/*
 * Holds a whole order as one object graph: header fields, then the delivery, money, invoice and
 * operator parts, then lists of lines, promotions, suits, price items and logs. The constructor
 * creates the four parts and the Details and Promotions lists so that callers can fill them at
 * once. Suits, PriceDetails and Logs are left null. SwapOrder derives from this class, so all of
 * this holds for exchange orders too.
 */
using System;
using System.Collections.Generic;

namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// An order with its delivery, money, invoice, lines, promotions and suits.
    /// </summary>
    public class OrderInfo
    {
        public OrderInfo()
        {
            ShipInfo = new OrderShipInfo();
            SumInfo = new OrderSumInfo();
            InvoiceInfo = new OrderInvoiceInfo();
            OperatorInfo = new OrderOperatorInfo();
            Details = new List<OrderDetailInfo>();
            Promotions = new List<OrderPromotion>();
        }

        public long Id { get; set; }

        public long PrevOrderID { get; set; }

        public int UserID { get; set; }

        public string UserName { get; set; }

        public string UserTrueName { get; set; }

        public string WebSourceUserName { get; set; }

        public DateTime PostTime { get; set; }

        public int StatusCode { get; set; }

        public string StatusName { get; set; }

        public int TransferStatus { get; set; }

        public bool IsFreeze { get; set; }

        /// <summary>
        /// OrderSourceCode and OrderTypeCode are bytes, so their codes must fit in the range 0 to
        /// 255.
        /// </summary>
        public byte OrderSourceCode { get; set; }

        public byte OrderTypeCode { get; set; }

        public string MediaCode { get; set; }

        public string HouseCode { get; set; }

        public string SendCode { get; set; }

        public decimal Weight { get; set; }

        public string PaymentTypeId { get; set; }

        public string PaymentType { get; set; }

        /// <summary>
        /// TotalSum is a stored value; nothing here keeps it in step with SumInfo or with the line
        /// prices.
        /// </summary>
        public decimal TotalSum { get; set; }

        public OrderShipInfo ShipInfo { get; set; }

        public OrderSumInfo SumInfo { get; set; }

        public OrderInvoiceInfo InvoiceInfo { get; set; }

        public OrderOperatorInfo OperatorInfo { get; set; }

        public List<OrderDetailInfo> Details { get; set; }

        public List<OrderPromotion> Promotions { get; set; }

        /// <summary>
        /// Not created in the constructor, unlike Details and Promotions, so it is null until a
        /// list is assigned.
        /// </summary>
        public List<OrderSuitInfo> Suits { get; set; }

        public List<OrderPriceDetail> PriceDetails { get; set; }

        public List<OrderLogInfo> Logs { get; set; }

        public bool IsFreightFree { get; set; }

        public bool ContainVipMemberAreaProduct { get; set; }

        public bool IsContainVipMemberAreaProductPre { get; set; }

        public bool IsPointsEqualFreight { get; set; }

        public bool IsPointsEqualFreightPre { get; set; }

        public bool IsPointsEqualFreightHistory { get; set; }
    }
}
