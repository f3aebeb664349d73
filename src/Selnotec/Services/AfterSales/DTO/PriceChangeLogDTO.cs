namespace Selnotec.Services.AfterSales.DTO
{
    /// <summary>
    /// A price change made on an application line, written to AcceptLog.
    /// </summary>
    public class PriceChangeLogDTO
    {
        public string Sku { get; set; }

        public decimal OrigPrice { get; set; }

        public decimal NewPrice { get; set; }
    }
}
