namespace Selnotec.ERP.Model.Report
{
    /// <summary>
    /// Out-of-stock counts of a group of products, per warehouse city and in total.
    /// </summary>
    public class StockLackInfo
    {
        public StockLackInfo()
        {
            BJLack = new NumberPercentum();
            SHLack = new NumberPercentum();
            GZLack = new NumberPercentum();
            TotalLack = new NumberPercentum();
        }

        public int Products { get; set; }

        public NumberPercentum BJLack { get; set; }

        public NumberPercentum SHLack { get; set; }

        public NumberPercentum GZLack { get; set; }

        public NumberPercentum TotalLack { get; set; }
    }
}
