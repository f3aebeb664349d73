/*
 * Holds one purchase-order line. The parameterless constructor leaves every field at its default;
 * the other constructor fills product, name, unit, size, amount, price, tax rate and code.
 */
namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 采购单明细
    /// </summary>
    public class PurchaseDetailInfo
    {
        public PurchaseDetailInfo()
        {
        }

        /// <summary>
        /// PurchaseCode, LocationNo and IsQuanlity are not parameters, so they stay null or false
        /// until they are set.
        /// </summary>
        public PurchaseDetailInfo(string productCode, string productName, string unit, string size, int amount, decimal unitPrice, decimal inTaxRate, string code)
        {
            ProductCode = productCode;
            ProductName = productName;
            Unit = unit;
            Size = size;
            Amount = amount;
            UnitPrice = unitPrice;
            InTaxRate = inTaxRate;
            Code = code;
        }

        public string PurchaseCode { get; set; }

        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public string Unit { get; set; }

        public string Size { get; set; }

        public int Amount { get; set; }

        /// <summary>
        /// UnitPrice and InTaxRate are stored as given; no line total or tax is computed here.
        /// </summary>
        public decimal UnitPrice { get; set; }

        public decimal InTaxRate { get; set; }

        public string Code { get; set; }

        public string LocationNo { get; set; }

        public bool IsQuanlity { get; set; }
    }
}
