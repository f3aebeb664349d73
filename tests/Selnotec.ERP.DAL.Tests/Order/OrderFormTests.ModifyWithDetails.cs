/*
 * Tests how OrderForm.Modify rewrites an order inside a unit of work, and how VIP order rows are
 * read and cancelled. DeclareModify scripts every command Modify can send. Its two switches set
 * the stored freight-free flag and the status that the stock procedure returns. The tests change
 * which parts of the order changed and then check which commands ran, in what order, and whether
 * they shared one committed or rolled-back transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using Selnotec.Services;
using Selnotec.Services.Marketing.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public partial class OrderFormTests
    {
        /// <summary>
        /// storedFreightFree is what the orderEx_CS read returns. forOrderResult becomes the return
        /// status of ProcOrderFormModifyUpdateForOrder, where 0 makes Modify throw.
        /// </summary>
        private void DeclareModify(bool storedFreightFree, int forOrderResult)
        {
            Server.Procedure("ProcOrderFormUpdateEx7", "@FormCode bigint, @Addressee nvarchar(50), @TransferPrice decimal(18,2), @PackageSum decimal(18,2), @price decimal(18,2), @IsMustReturnMoneyToProductCard int, @Points int, @ReceiveTime nvarchar(50)", call => Answer.Affected(1));
            // With false stored here, the first test sees ProcOrderExCSUpdateFreightFree write
            // true. With true stored, the second test sees no such write after the read.
            Server.Query("SELECT isFreightFree FROM orderEx_CS WHERE Formcode='2012345'", call => Answer.Scalar(storedFreightFree));
            Server.Procedure("ProcOrderExCSUpdateFreightFree", "@orderId bigint, @isFreightFree bit", call => Answer.Affected(1));
            Server.Procedure("ProcOrderDetailDeleteAll", "@FormCode bigint", call => Answer.Affected(3));
            // The new line id 72 is the one the line-level promotion is written against, replacing
            // the 71 it had when read.
            Server.Procedure("ProcOrderDetailInsert7", "@lineid bigint output, @FormCode bigint, @ProductCode nvarchar(50), @OrderAmount int, @SellPrice decimal(18,2), @Points int, @PresentPoint int", call => Data.Outputs("@lineid", 72L));
            Server.Query("Delete OrderPromotion where formcode=2012345", call => Answer.Affected(1));
            Server.Query("INSERT INTO OrderPromotion(FormCode,LineID,PromotionId,PromotionName,IsConditionItem)", call => Answer.Affected(2));
            Server.Procedure("ProcOrderSuitInsert", "@FormCode bigint, @SuitRowNo int, @SuitCode nvarchar(50), @SuitName nvarchar(100), @VPrice decimal(18,2), @Price decimal(18,2)", call => Answer.Affected(1));
            // The procedure's return status, not a result set, carries the outcome here.
            Server.Procedure("ProcOrderFormModifyUpdateForOrder", "@FormCode bigint", call => new Answer { ReturnStatus = forOrderResult });
            Server.Procedure("ProcOrderFormPayPoints", "@rs int output, @formcode bigint, @oper nvarchar(50), @ip nvarchar(20)", call => Data.Outputs("@rs", 1));
            Server.Procedure("ProcOrderFormPayPointsWriteOffFreight", "@rs int output, @formcode bigint, @oper nvarchar(50), @ip nvarchar(20)", call => Data.Outputs("@rs", 1));
            Server.Query("UPDATE w_vip_order SET Status = -1 WHERE OrderCode = 2012345", call => Answer.Affected(1));
            Server.Query("insert into w_Vip_Order(OrderCode,State,IsPoint,Addtime,History)", call => Answer.Affected(1));
            Server.Query("UPDATE w_Vip_Order SET IsPoint = ", call => Answer.Affected(1));
        }

        /// <summary>
        /// Runs work in a unit of work and completes it only if work returns. If work throws,
        /// Complete is skipped, so disposing the unit rolls everything back, which the last part of
        /// the second test relies on.
        /// </summary>
        private static void InUnit(Action work)
        {
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                work();
                uow.Complete();
            }
        }

        [Fact]
        public void ModifyRewritesHeaderAndWhenChangedTheLinesPromotionsSuitsStockPointsAndVipTogether()
        {
            DeclareModify(false, 1);
            OrderInfo order = NewOrder(300);
            order.Promotions.Add(new OrderPromotion(order, new PromotionInfo("P3", null, false)));
            order.SumInfo.Freight = 10m;
            order.SumInfo.AdditionalSum = 3m;
            order.IsPointsEqualFreightHistory = false;
            // The true argument marks the lines as changed, which is what triggers the delete and
            // reinsert of lines, promotions and suits. The 1 becomes
            // @IsMustReturnMoneyToProductCard.
            InUnit(() => new OrderForm().Modify(order, true, 1));

            IReadOnlyList<Request> r = Server.Requests;
            // The nulls are plain text commands: the freight-free read, the promotion delete and
            // insert, the w_Vip_Order insert, and the final IsPoint update. The procedures fall
            // between them in exactly this order.
            Assert.Equal(new[] { "ProcOrderFormUpdateEx7", null, "ProcOrderExCSUpdateFreightFree", "ProcOrderDetailDeleteAll", "ProcOrderDetailInsert7", null, null, "ProcOrderSuitInsert", "ProcOrderFormModifyUpdateForOrder", "ProcOrderFormPayPoints", null, "ProcOrderFormPayPointsWriteOffFreight", null },
                r.Select(x => x.IsProcedure ? x.Text : null));
            // @Points carries the 300 given to NewOrder. @TransferPrice is the Freight of 10 set
            // above.
            Assert.Equal(new object[] { 2012345L, "张三", 10m, 3m, 199m, 1, 300, "周末" }, new[] { "@FormCode", "@Addressee", "@TransferPrice", "@PackageSum", "@price", "@IsMustReturnMoneyToProductCard", "@Points", "@ReceiveTime" }.Select(n => r[0][n]));
            Assert.Equal(new object[] { 2012345L, true }, r[2].Values());
            Assert.Contains("VALUES(2012345,0,'P3','',0);", r[6].Text);
            Assert.Contains("VALUES(2012345,72,'P2','买一送一',1);", r[6].Text);
            Assert.EndsWith("values(2012345,0,0,getdate(),0)", r[10].Text);
            Assert.Equal("UPDATE w_Vip_Order SET IsPoint = 1,History = 1 WHERE OrderCode = 2012345", r[12].Text);
            // Every command, procedure or text, ran in one transaction, and all of it committed.
            Assert.Single(r.Select(x => x.TransactionId).Distinct());
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }

        [Fact]
        public void ModifyLeavesLinesAloneWhenUnchangedAndRollsBackWhenStockIsShort()
        {
            DeclareModify(true, 1);
            OrderInfo order = NewOrder(0);
            order.ContainVipMemberAreaProduct = false;
            order.IsContainVipMemberAreaProductPre = true;
            // With the lines marked unchanged, only the header update and the freight-free read
            // run. The VIP area flag changing from true to false adds no command.
            InUnit(() => new OrderForm().Modify(order, false, 0));
            Assert.Equal(new[] { "ProcOrderFormUpdateEx7", "SELECT isFreightFree FROM orderEx_CS WHERE Formcode='2012345'" }, Server.Requests.Select(x => x.Text));

            Server.Clear();
            DeclareModify(true, 1);
            // Moving IsPointsEqualFreight from true to false ends with the VIP rows being
            // cancelled and IsPoint cleared, and points are not paid again.
            order.IsPointsEqualFreight = false;
            order.IsPointsEqualFreightPre = true;
            InUnit(() => new OrderForm().Modify(order, true, 0));
            Assert.Equal("UPDATE w_vip_order SET Status = -1 WHERE OrderCode = 2012345", Server.Requests[Server.Requests.Count - 2].Text);
            Assert.Equal("UPDATE w_Vip_Order SET IsPoint = 0 WHERE OrderCode = 2012345", Server.Requests.Last().Text);
            Assert.DoesNotContain(Server.Requests, x => x.Text == "ProcOrderFormPayPoints");

            Server.Clear();
            DeclareModify(true, 0);
            // A stock status of 0 makes Modify throw a plain Exception right after
            // ProcOrderFormModifyUpdateForOrder. Every earlier command in the unit is then rolled
            // back.
            Assert.Throws<Exception>(() => InUnit(() => new OrderForm().Modify(order, true, 0)));
            Assert.Equal("ProcOrderFormModifyUpdateForOrder", Server.Requests.Last().Text);
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));
        }

        [Fact]
        public void VipOrdersAreReadWithNullsAsDefaultsAndCancelled()
        {
            DateTime added = new DateTime(2026, 12, 1, 9, 30, 0);
            // The second row has nulls in State, IsPoint and history, which GetVipOrder turns into
            // false, 0 and false.
            Server.Query("SELECT * FROM w_vip_order(nolock) WHERE OrderCode = 2012345", call => Answer.Rows(Data.Table("ID,OrderCode,State,IsPoint,Addtime,Status,history",
                Data.Row(1, 2012345L, true, 1, added, 0, true), Data.Row(2, 2012345L, null, null, added, -1, null))));
            Server.Query("UPDATE w_vip_order SET Status = -1 WHERE OrderCode = 2012345", call => Answer.Affected(1));

            OrderForm dal = new OrderForm();
            IList<VipPointedOrderDTO> vip = dal.GetVipOrder(2012345);
            dal.CancelVipOrder(2012345);

            Assert.Equal(new object[] { 1, 2012345L, true, 1, added, 0, true }, new object[] { vip[0].Id, vip[0].OrderId, vip[0].State, vip[0].IsPoint, vip[0].Addtime, vip[0].Status, vip[0].History });
            Assert.Equal(new object[] { 2, false, 0, -1, false }, new object[] { vip[1].Id, vip[1].State, vip[1].IsPoint, vip[1].Status, vip[1].History });
            // One read and one cancel: CancelVipOrder sends just the Status = -1 update.
            Assert.Equal(2, Server.Requests.Count);
        }
    }
}
