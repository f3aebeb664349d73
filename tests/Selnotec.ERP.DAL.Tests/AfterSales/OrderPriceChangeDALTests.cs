/*
 * Runs each write of the order price-change data layer once against a scripted SQL server and
 * checks the recorded requests in call order. The five calls are an insert of the premium row, a
 * cancel by acceptance code, a confirm by swap order, a confirm by acceptance code and a
 * stored-procedure write-back. Each scripted answer reports one affected row.
 */
using System.Linq;
using Selnotec.ERP.DAL.AfterSales;
using Selnotec.Services.AfterSales;
using Selnotec.Services.AfterSales.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.AfterSales
{
    public class OrderPriceChangeDALTests : StandInTest
    {
        public OrderPriceChangeDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ThePremiumRowIsInsertedThenSettledCancelledOrWrittenBack()
        {
            Server.Query("INSERT INTO OriginalOrderPremium", call => Answer.Affected(1));
            Server.Query("update OriginalOrderPremium set status=-1", call => Answer.Affected(1));
            Server.Query("SET [HappenTime]=getdate(),[Status]=1 WHERE [SwapOrderId]=@SwapOrderId", call => Answer.Affected(1));
            Server.Query("update OriginalOrderPremium set status=1", call => Answer.Affected(1));
            Server.Procedure("ProcOriginalOrderPremiumWriteBackWhenSwapOrderRejected", "@SwapOrderId nvarchar(20)", call => Answer.Affected(1));
            IOrderPriceChangeService service = new OrderPriceChangeDAL();

            service.Add(new OrderItemPriceAlterationDTO
            {
                OrderId = "9001", SKU = "SKU1", OrderItemId = 77, Amount = 2, OldPrice = 100m, NewPrice = 80m, PriceDiff = 20m, Status = 0,
                Application = new ApplicationDTO { Id = "A100", NewOrderId = 9002 }
            });
            service.Cancel("A100");
            service.ConfirmWhenSwapOrderDelivered("9002");
            // A null code reaches the server as an empty @AcceptCode, which the fourth assertion
            // checks.
            service.ConfirmWhenReturnInWarehouse(null);
            service.WriteBackWhenSwapOrderRejected("9002");

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(5, r.Length);
            Assert.Contains("VALUES(@FormCode,@AcceptCode", r[0].Text);
            // The insert binds OrderId and Application.Id first, then an empty string, then
            // NewOrderId and OrderItemId as longs, then 0m, Amount and the three prices, and it
            // ends with true and 0.
            Assert.Equal(new object[] { "9001", "A100", "", 9002L, "SKU1", 77L, 0m, 2, 100m, 80m, 20m, true, 0 }, r[0].Parameters.Select(p => p.Value));
            Assert.Equal("A100", r[1]["@AcceptCode"]);
            Assert.Equal("9002", r[2]["@SwapOrderId"]);
            Assert.Equal("", r[3]["@AcceptCode"]);
            Assert.True(r[4].IsProcedure);
            Assert.Equal("9002", r[4]["@SwapOrderId"]);
        }
    }
}
