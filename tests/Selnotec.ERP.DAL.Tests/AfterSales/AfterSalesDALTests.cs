using System;
using System.Collections.Generic;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Model.Orders;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.AfterSales;
using Selnotec.Services;
using Selnotec.Services.AfterSales.DTO;
using Selnotec.Services.Common.DTO;
using Selnotec.Services.Legacy.AfterSales.DTO;
using Selnotec.Services.Order.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.AfterSales
{
    public class AfterSalesDALTests : StandInTest
    {
        public AfterSalesDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        private static SwapOrderDTO Order()
        {
            return new SwapOrderDTO
            {
                OriginalOrderId = "9001", ReceiptId = "R100", ReturnWay = 2, GoodsSum = 260m, PromotionCarriedForward = 15m,
                DeliveryInfo = new DeliveryInfoDTO { Addressee = "张三", Province = "广东" }, Operator = new OperatorDTO { Id = "cs01", Name = "张三", IP = "10.0.0.1" },
                Items = new List<AfterSalesOrderItemDTO>
                {
                    new AfterSalesOrderItemDTO { SKUId = "SKU1", Amount = 2, Price = 100m, Discount = 20m, SuitId = "S1", SuitSerialNumber = 1 },
                    new AfterSalesOrderItemDTO { SKUId = "SKU2", Amount = 1, Price = 60m, SuitId = "S1", SuitSerialNumber = 2 }
                },
                Suits = new List<CustomSuitDTO> { new CustomSuitDTO { Id = "S1", SerialNumber = 1 } }
            };
        }

        private void DeclareCreate(long formCode)
        {
            // The detail lambda captures this local, so the counter persists across calls. The
            // first ProcOrderDetailInsert7 call returns 701 and the second returns 702, and these
            // become the two items' Ids in item order.
            long line = 700;
            // The @FormCode output is the number the new order receives. The failure test passes
            // zero here to make creation throw.
            Server.Procedure("ProcOrderFormInsertSwap3", "", call => new Answer { Outputs = { ["@FormCode"] = formCode } });
            Server.Procedure("ProcOrderDetailInsert7", "", call => new Answer { Outputs = { ["@lineid"] = ++line } });
            Server.Query("INSERT INTO OrderPrices", call => Answer.Affected(1));
            Server.Query("INSERT INTO OrderSuit", call => Answer.Affected(1));
            Server.Procedure("ProcOrderLogInsertSub", "", call => Answer.Affected(1));
        }

        [Fact]
        public void CreateSwapOrderWritesOrderLinesCarriedPromotionSuitsAndLogUnderTheNewNumberInOneUnit()
        {
            DeclareCreate(9002);
            SwapOrderDTO order = Order();

            using (IUnitOfWork unit = Data.UnitOfWork())
            {
                new AfterSalesDAL().CreateSwapOrder(order, "A100");
                // Calling Complete before disposal is what lets every request end as Committed;
                // without it the unit rolls back.
                unit.Complete();
            }

            Assert.Equal("9002", order.Id);
            Assert.Equal(new[] { 701L, 702L }, order.Items.Select(i => i.Id));
            Request[] r = Server.Requests.ToArray();
            // There are six requests in a fixed order: the header procedure, one detail procedure
            // per item, the price row, one suit row and the log procedure.
            Assert.Equal(6, r.Length);
            Assert.Equal(new object[] { 2, "A100", "R100", 260m, "9001", "张三" }, new[] { r[0]["@returnWay"], r[0]["@AcceptCode"], r[0]["@returnsCode"], r[0]["@Price"], r[0]["@OldOrder"], r[0]["@Addressee"] });
            // Each detail call carries the new order number as a long, not as the string stored in
            // order.Id.
            Assert.Equal(new object[] { 9002L, "SKU1", 2, 100m, 20m, 9002L, "SKU2" }, new[] { r[1]["@FormCode"], r[1]["@ProductCode"], r[1]["@OrderAmount"], r[1]["@SellPrice"], r[1]["@Discount"], r[2]["@FormCode"], r[2]["@ProductCode"] });
            // The price row sends the number as a string, then 0, then the carried-forward
            // promotion negated, so 15 becomes -15.
            Assert.Equal(new object[] { "9002", 0, -15m }, r[3].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "9002", 1, "9001", "S1", 200m, 160m }, r[4].Parameters.Select(p => p.Value));
            // The suit insert text must contain this select list verbatim, with index-suffixed
            // parameters for the first suit. Renaming a parameter or reordering the columns fails
            // here.
            Assert.Contains("@FormCode0,@SuitRowNo0,SuitCode,SuitName,@VPrice0,@Price0", r[4].Text);
            // The operator is logged as Name(Id).
            Assert.Equal(new object[] { 9002L, "张三(cs01)", "创建订单" }, new[] { r[5]["@FormCode"], r[5]["@Operater"], r[5]["@LogTxt"] });
            Assert.Single(r.Select(x => x.TransactionId).Distinct());
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }

        [Fact]
        public void AnOrderNumberOfZeroFailsTheCreationBeforeAnyLineIsWritten()
        {
            DeclareCreate(0);

            using (Data.UnitOfWork())
            {
                // Assert.Throws matches the exact type, so the DAL must throw a plain Exception
                // with this message, not a subclass.
                Assert.Equal("创建订单失败", Assert.Throws<Exception>(() => new AfterSalesDAL().CreateSwapOrder(Order(), "A100")).Message);
            }

            // Only the header request was recorded, so a zero number stops creation before any
            // detail line is written. The unit was never completed, so that request rolled back.
            Assert.Equal(TransactionOutcome.RolledBack, Server.Requests.Single().Outcome);
        }

        [Fact]
        public void ReadsAndWritesAroundTheSwapOrderSendTheOrderAndMapTheRows()
        {
            // The procedure returns status 1 only for order 9001, which CanApplyNewAfterSalesRule
            // turns into true; any other order gives false.
            Server.Procedure("ProcCanApplyNewAfterSales", "", call => new Answer { ReturnStatus = "9001".Equals(call["@OrderId"]) ? 1 : 0 });
            // A row with the original number and its post time comes back only for 9002; other
            // numbers get an empty table.
            Server.Query("if exists(select 0 from OrderForm(nolock) where FormCode=@FormCode and OrigOrder>0)", call => "9002".Equals(call["@FormCode"])
                ? Answer.Rows(Data.Table("FormCode,PostTime", Data.Row(9001L, new DateTime(2026, 11, 1)))) : Answer.Rows(Data.Table("FormCode,PostTime")));
            Server.Query("select origorder from orderform", call => Answer.Scalar("9002".Equals(call["@FormCode"]) ? 9001L : 0L));
            // The snapshot XML arrives split across rows, and GetSnapshotXml must join them in
            // order to produce <SS></SS>.
            Server.Procedure("ProcOrderGetSnapshotXML", "", call => Answer.Rows(Data.Table("x", Data.Row("<SS>"), Data.Row("</SS>"))));
            Server.Query("SELECT formcode,status FROM OrderForm", call => Answer.Rows(Data.Table("formcode,status", Data.Row(9002L, 1))));
            // The second row's null LineId checks that a missing line id maps to 0.
            Server.Query("from ReturnsForm f join ReturnsDetail d", call => Answer.Rows(Data.Table("LineId,Amount", Data.Row(7001L, 2), Data.Row(null, 1))));
            Server.Query("INSERT INTO OrderSnapshot", call => Answer.Affected(1));
            Server.Procedure("ProcOrderRedeployInsert", "", call => Answer.Affected(1));
            Server.Query("UPDATE Orderredeploy SET FormCode", call => Answer.Affected(2));
            Server.Procedure("ProcRedeployUpdateForOrder", "", call => Answer.Affected(1));
            var dal = new AfterSalesDAL();
            var application = new ApplicationDTO { NewOrderId = 9003 };
            // The row's own FormCode 1 is not what gets written; SaveOrderRedeploy sends the
            // application's NewOrderId 9003 instead.
            application.OrderRedeploy.Add(new OrderRedeploy { FormCode = 1, ProductCode = "SKU1", HouseCode = "H1", OrderHouseCode = "H2", Amount = 2 });

            Assert.Equal(new[] { true, false }, new[] { dal.CanApplyNewAfterSalesRule("9001"), dal.CanApplyNewAfterSalesRule("9005") });
            Assert.Equal(9001L, dal.GetOriginalOrder("9002", out DateTime posted));
            Assert.Equal(new DateTime(2026, 11, 1), posted);
            // The single-argument overload returns a string, and a number with no original comes
            // back as "0".
            Assert.Equal("0", dal.GetOriginalOrder("9999"));
            // An order with no original yields its own number, so 9001 maps to itself while 9002
            // maps to 9001.
            Assert.Equal(new[] { "9001", "9001" }, new[] { dal.GetOrigOrderId("9002"), dal.GetOrigOrderId("9001") });
            Snapshot snap = dal.GetLatest("9001");
            CartDTO swap = Assert.Single(dal.GetSwapOrders("9001"));
            List<ApplicationReturnDetailDTO> items = dal.GetReturnItems("9001");
            Assert.True(dal.SaveSnap("9001", 2, new DateTime(2026, 12, 1), 1, null));
            dal.SaveOrderRedeploy(application);
            dal.UpdateOrderRedeploy("9002", 9003);
            dal.ModifyOrderForOrder(9003, -1, "张三");

            Assert.Equal("9001", snap.OrderId);
            Assert.NotNull(snap.Content);
            Assert.Equal(new[] { "9002", "1" }, new[] { swap.OrderId, swap.OrderStatus });
            Assert.Equal(new object[] { 7001L, 2, 0L, 1 }, new object[] { items[0].LineId, items[0].Amount, items[1].LineId, items[1].Amount });
            // The six reads above each issue one request. Skipping six leaves GetLatest,
            // GetSwapOrders, GetReturnItems, SaveSnap, SaveOrderRedeploy, UpdateOrderRedeploy and
            // ModifyOrderForOrder at indexes 0 to 6.
            Request[] r = Server.Requests.Skip(6).ToArray();
            Assert.Equal(new object[] { "9001", "9001", "9001" }, new[] { r[0]["@orderId"], r[1]["@OrderId"], r[2]["@OrderId"] });
            // SaveSnap's null last argument goes out as an empty string in second position, right
            // after the order number.
            Assert.Equal(new object[] { "9001", "", 2, new DateTime(2026, 12, 1), 1 }, r[3].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 9003L, "SKU1", "H1", "H2", 2 }, r[4].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 9003L, "9002" }, new[] { r[5]["@NewFormCode"], r[5]["@FormCode"] });
            Assert.Equal(new object[] { 9003L, -1, "张三" }, r[6].Parameters.Select(p => p.Value));
            // This call comes last so its extra request does not shift the indexes checked above.
            Assert.Equal("<SS></SS>", dal.GetSnapshotXml("9001"));
        }
    }
}
