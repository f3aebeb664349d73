/*
 * Describes one return stock-in batch by number, integer type and warehouse, and carries its
 * per-product quantities in a list that starts null until a caller assigns it.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换货入库批次
    /// </summary>
    public class ReturnBatchHead
    {
        public string BatchNo { get; set; }
        public int BatchType { get; set; }
        public string HouseCode { get; set; }
        public string CreatMan { get; set; }
        public string UpdateMan { get; set; }
        public List<ReturnBatchInHouse> ListInHouse { get; set; }
    }
}
