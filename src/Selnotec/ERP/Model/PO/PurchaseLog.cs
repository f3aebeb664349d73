/*
 * Records one operation on a purchase order: its type, operator, description and product code,
 * with the old and new decimal values.
 */
namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 采购单操作日志
    /// </summary>
    public class PurchaseLog
    {
        public string PurchaseCode { get; set; }

        public string Type { get; set; }

        public string Oper { get; set; }

        public string Desp { get; set; }

        public string ProductCode { get; set; }

        public decimal OldValue { get; set; }

        public decimal NewValue { get; set; }
    }
}
