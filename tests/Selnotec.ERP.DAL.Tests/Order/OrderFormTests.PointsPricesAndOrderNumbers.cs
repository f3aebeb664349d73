/*
 * Tests the small single-command OrderForm members: paying points, freight write-off, the
 * promotion check, the orderEx_CS freight-free flag, price saving, order number generation and the
 * goods lookup by products or sales categories. Each is checked by its return value or by the
 * position and text of its request, so the call order fixes the indices asserted at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public partial class OrderFormTests
    {
        [Fact]
        public void PointsFreightPricesAndNewOrderNumbersGoThroughTheirCommands()
        {
            int latest = 0;
            Server.Procedure("ProcOrderFormPayPoints", "@rs int output, @formcode bigint, @oper nvarchar(50), @ip nvarchar(20)", call => Data.Outputs("@rs", 1));
            Server.Procedure("ProcOrderFormPayPointsWriteOffFreight", "@rs int output, @formcode bigint, @oper nvarchar(50), @ip nvarchar(20)", call => Data.Outputs("@rs", 0));
            Server.Procedure("ProcIsPromotionOrder", "@formcode bigint", call => Answer.Scalar(true));
            Server.Procedure("ProcOrderExCSUpdateFreightFree", "@orderId bigint, @isFreightFree bit", call => Answer.Affected(1));
            Server.Query("SELECT isFreightFree FROM orderEx_CS WHERE Formcode='2012345'", call => Answer.Empty);
            Server.Query("INSERT INTO OrderPrices(FormCode,PriceTypeId,Amount) VALUES(2012345,2,15.5);", call => Answer.Affected(1));
            // The scripted number generator returns @OrderSource times 1,000,000 plus a running
            // counter, so each result shows both the source used and the call order.
            Server.Procedure("ProcOrderFormGetNo", "@OrderSource int, @len int, @LatestNo bigint output", call => Data.Outputs("@LatestNo", (int)call["@OrderSource"] * 1000000L + ++latest));
            Server.Query("select * from View_GoodsForOrder where   ([productcode] in (", call => Answer.Rows(Goods()));

            OrderForm dal = new OrderForm();
            Assert.Equal(1, dal.PayPoints(2012345, "客服A", "10.0.0.1"));
            Assert.Equal(0, dal.PayPointsWriteOffFreight(2012345, "客服A", "10.0.0.1"));
            Assert.True(dal.IsPromotionOrder(2012345));
            dal.SetOrderExCsIsFreightFree(2012345, true);
            // An empty answer to the freight-free read comes back as false.
            Assert.False(dal.GetOrderExCsIsFreightFree(2012345));
            dal.SavePrice(2012345, new List<OrderPriceDetail> { new OrderPriceDetail { PriceType = 2, Sum = 15.5m } });
            // An empty price list sends nothing, which is why the first GenerateOrderId call is
            // r[6] and not r[7].
            dal.SavePrice(2012345, new List<OrderPriceDetail>());
            OrderInfo fromCallCenter = new OrderInfo { PrevOrderID = 3012345 };
            dal.GenerateOrderId(fromCallCenter);
            OrderInfo fresh = new OrderInfo();
            dal.GenerateOrderId(fresh);
            // The order with PrevOrderID 3012345 was numbered with source 3 and length 5, giving 3
            // × 1,000,000 + 1 = 3000001. The fresh order used source 1 on the second call, giving
            // 1000002.
            Assert.Equal(new[] { 3000001L, 1000002L }, new[] { fromCallCenter.Id, fresh.Id });
            Assert.Single(dal.GetGoodsByProductIdsOrSalesCategoryIds(new List<string> { "P01" }, new List<string>()));
            dal.GetGoodsByProductIdsOrSalesCategoryIds(new List<string>(), new List<string> { "12", "13" });

            IReadOnlyList<Request> r = Server.Requests;
            Assert.Equal(new object[] { 2012345L, "客服A", "10.0.0.1" }, new[] { r[0]["@formcode"], r[0]["@oper"], r[0]["@ip"] });
            Assert.Equal(new object[] { 2012345L, true }, r[3].Values());
            Assert.Equal(new object[] { 3, 5 }, new[] { r[6]["@OrderSource"], r[6]["@len"] });
            // When one list is empty, the query still gets a placeholder '0' in its place: the
            // empty categories give in('0'), and the empty products give in ('0').
            Assert.Contains("([productcode] in ('P01') or", r[8].Text);
            Assert.Contains("where w_CateSelect.PCID in('0')))", r[8].Text);
            Assert.Contains("([productcode] in ('0') or", r[9].Text);
            // Category ids go in unquoted, while product codes are quoted.
            Assert.Contains("where w_CateSelect.PCID in(12,13)))", r[9].Text);
        }
    }
}
