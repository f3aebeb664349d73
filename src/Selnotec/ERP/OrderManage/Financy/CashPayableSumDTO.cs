/*
 * Carries one summary row of the cash a delivery station owes for a batch: serial number, creation
 * date, station, order count, total, paid and cash amounts, and warehouse and address fields. It
 * holds a count of orders where the per-order CashPayableDTO holds a single order id.
 */
using System;

namespace Selnotec.ERP.OrderManage.Financy
{
    /// <summary>
    /// Cash a delivery station owes, summed per batch.
    /// </summary>
    public class CashPayableSumDTO
    {
        public long SerialNumber { get; set; }

        public DateTime CreatedDate { get; set; }

        public string StationName { get; set; }

        public int OrderAmount { get; set; }

        public decimal TotalAmount { get; set; }

        public decimal PaidAmount { get; set; }

        public decimal CashAmount { get; set; }

        public string HouseCode { get; set; }

        public string SendHouseSign { get; set; }

        public string Address { get; set; }
    }
}
