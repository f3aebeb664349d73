/*
 * Checks that a cost rate range query returns each product code once, in order of first
 * appearance.
 */
using System.Linq;
using Selnotec.ERP.DAL.Product;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class FloatRateProductListTests : StandInTest
    {
        public FloatRateProductListTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ProductsInTheCostRateRangeComeBackOnceEachInOrder()
        {
            // 1000002 appears twice, at rates 0.3 and 0.5.
            Server.Procedure("ProcFlotPointProductListStatX", "@BillCode varchar(20), @ProductCode varchar(20), @LowRate decimal(18,4), @HighRate decimal(18,4)",
                call => Answer.Rows(Data.Table("productcode,Rate", Data.Row("1000002", 0.3m), Data.Row("1000001", 0.4m), Data.Row("1000002", 0.5m))));

            var ids = new FloatRateProductList().GetProductIdListByCostRateRange("B01", "", 0.2m, 0.6m);

            // The duplicate is dropped and 1000002 stays first.
            Assert.Equal(new[] { "1000002", "1000001" }, ids);
            // An empty product code is passed through as empty, with both rate bounds as decimals.
            Assert.Equal(new object[] { "B01", "", 0.2m, 0.6m }, Server.Requests.Single().Parameters.Select(p => p.Value));
        }
    }
}
