/*
 * Carries the cash a delivery station owes for a single order, with receipt and creation dates.
 * CashPayableSumDTO, in another namespace, carries the batch sum and has an order count in place
 * of OrderId.
 */
using System;

namespace Selnotec.Services.Financy
{
    /// <summary>
    /// Cash a delivery station owes for one order.
    /// </summary>
    public class CashPayableDTO
    {
        public long SerialNumber { get; set; }

        public long OrderId { get; set; }

        public decimal TotalAmount { get; set; }

        public decimal PaidAmount { get; set; }

        public decimal CashAmount { get; set; }

        public string SendHouseSign { get; set; }

        public string HouseCode { get; set; }

        public string StationName { get; set; }

        public DateTime ReceiptDate { get; set; }

        public DateTime CreatedDate { get; set; }

        public string Address { get; set; }
    }
}
