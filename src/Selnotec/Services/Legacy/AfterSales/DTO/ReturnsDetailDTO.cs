/*
 * Holds a returns line with every value as a string, including quantities, prices, discount, row
 * numbers and points, so callers must parse these before doing arithmetic and format them when
 * filling the object. The fields with the suffix Com mirror product, amount, price, suit and row.
 */
namespace Selnotec.Services.Legacy.AfterSales.DTO
{
    /// <summary>
    /// A line of a returns form, with its exchange counterpart, as text.
    /// </summary>
    public class ReturnsDetailDTO
    {
        public string ProductId { get; set; }

        public string ProductName { get; set; }

        public string Size { get; set; }

        public string StockInAmount { get; set; }

        public string SellPrice { get; set; }

        public string Discount { get; set; }

        public string SuitCode { get; set; }

        public string SuitRowNo { get; set; }

        public string ProductCodeCom { get; set; }

        public string AmountCom { get; set; }

        public string SellPriceCom { get; set; }

        public string SuitCodeCom { get; set; }

        public string SuitRowNoCom { get; set; }

        public string ReturnPoints { get; set; }
    }
}
