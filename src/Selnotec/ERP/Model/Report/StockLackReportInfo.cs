/*
 * Groups the figures of the daily out-of-stock report.
 */
namespace Selnotec.ERP.Model.Report
{
    /// <summary>
    /// The daily out-of-stock report.
    /// </summary>
    public class StockLackReportInfo
    {
        /// <summary>
        /// Unlike StockLackInfo, which creates its parts, this class creates none, so every
        /// reference property here stays null until assigned.
        /// </summary>
        public StockLackInfo AllProductsLack { get; set; }

        public StockLackInfo HotProductsLack { get; set; }

        public StockLackInfo HotOnSaleProductsLack { get; set; }

        public NumberPercentum OffSales { get; set; }

        public NumberPercentum OnRedeploy { get; set; }

        public NumberPercentum OnRedeployAmount { get; set; }

        public int ThreeAllInStock { get; set; }

        public NumberPercentum ThreeUnbalance { get; set; }
    }
}
