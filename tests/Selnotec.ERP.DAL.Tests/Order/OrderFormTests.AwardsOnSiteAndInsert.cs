/*
 * Exercises OrderForm's small lookups, award editing, order insertion and campaign auditing
 * against a scripted server. Each test registers answers by SQL fragment or by procedure
 * signature, then calls the data-access methods. It then reads Server.Requests to check parameter
 * values, SQL text, target database and transaction outcome. The request list builds up within a
 * test, so positional indexes depend on the exact call order, and Server.Clear empties it.
 * DeclareAwards, NewOrder and DeclareInsert prepare what EditAwards and Insert need, and each is
 * reused for both the success path and the rollback path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public partial class OrderFormTests
    {
        /// <summary>
        /// One pass over many small methods; each answer is picked so the method's conversion
        /// shows, such as DBNull or an empty result becoming 0 or false. The second half then
        /// checks what a few of them sent.
        /// </summary>
        [Fact]
        public void TheOrderLookupsAndSmallUpdatesReadWhatTheDatabaseGives()
        {
            // Only text ending in 2012346 has an original order; any other code gets DBNull, which
            // GetOrigOrder reports as 0 below.
            Server.Query("select OrigOrder from OrderForm where FormCode=", call => call.Text.EndsWith("2012346") ? Answer.Scalar(2012345L) : Answer.Scalar(DBNull.Value));
            Server.Query("select FormCode from OrderForm where OrigOrder=2012345", call => OrderKit.Rows(2012346, 2012347));
            // ExistsReturnsCode maps this scalar 1 to true, and ExistsChangeOrder maps the 0 on
            // the next registration to false.
            Server.Query("where ReturnsCode=@ReturnsCode and status = 1)", call => Answer.Scalar(1));
            Server.Query("where NoticeCode=@NoticeCode and status = 1)", call => Answer.Scalar(0));
            Server.Procedure("ProcOrderFormConfirmInfoUpdate", "@FormCode bigint, @Staff nvarchar(50), @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderDetailGetAwards", "@FormCode bigint", call => OrderKit.Rows(1));
            Server.Procedure("ProcOrderFormCheckPaidPrice", "@formcode bigint", call => Answer.Affected(1));
            Server.Procedure("ProcGetOnSiteBalance", "@FormCode bigint", call => Answer.Scalar(12.5m));
            Server.Procedure("ProcGetOnSiteExchange", "@FormCode bigint", call => Answer.Scalar(7m));
            Server.Query("SELECT abs(ReturnCash) FROM acceptform WHERE NewFormCode=@FormCode", call => Answer.Scalar(30m));
            Server.Query("from onsitepayment T1", call => OrderKit.Rows(2));
            Server.Procedure("ProcPhoneBankGetIDCard", "@FormCode bigint, @PaymentTypeID nvarchar(10)", call => Answer.Scalar("440301199001011234"));
            Server.Procedure("ProcStockRedeployAutoFormCode", "@Index int, @FormCode bigint", call => Answer.Affected(1));
            Server.Procedure("ProcBatchPickGetFormCodeByBatchPickCode", "@batchPickCode nvarchar(50)", call => OrderKit.Rows(2012345, 2012346));
            Server.Query("SELECT COUNT(0) FROM dbo.CreditCard(nolock)", call => Answer.Scalar(0));
            Server.Query("select NoticeCode from notice where FormCode = 2012345", call => Data.One("NoticeCode", "N001"));
            // Only notice N001 finds a form; any other code gets no row, and GetFormIdByNoticeId
            // then returns 0.
            Server.Query("SELECT FORMCODE FROM NOTICE WHERE NOTICECODE = @NoticeCode", call => "N001".Equals(call["@NoticeCode"]) ? Answer.Scalar(2012345L) : Answer.Empty);
            Server.Query("SELECT isnull(Points,0) Points FROM bank WHERE UserID = (SELECT UserID", call => Answer.Scalar(500));
            // An empty answer for the direct bank lookup, which GetUserPointsFromBank reports as
            // 0.
            Server.Query("SELECT isnull(Points,0) Points FROM bank WHERE UserID = 1001", call => Answer.Empty);
            Server.Query("SELECT isnull(Points,0) Points FROM OrderForm WHERE FormCode = 2012345", call => Answer.Scalar(300));
            Server.Query("select PrintException from X", call => OrderKit.Rows(3));
            Server.Query("update OrderForm set Status=-2 where FormCode=@FormCode", call => Answer.Affected(1));
            Server.Query("SELECT COUNT(0) from OrderForm o(nolock) inner join OrderDetail od(nolock)", call => Answer.Scalar(0));
            Server.Query("select status from orderform where formcode = @FormCode", call => Answer.Scalar(6));
            Server.Procedure("ProcAddDisuseOrder", "@FormCode bigint, @Status int, @DisuseFlow int, @UserName nvarchar(50)", call => Answer.Affected(1));
            Server.Query("SELECT COUNT(1) FROM OrderForm WHERE FormCode = 2012345", call => Answer.Scalar(1));
            Server.Query("SELECT ISNULL(SUM(Amt_Red),0) FROM OrderPay_Log", call => Answer.Scalar(8m));
            // @PaidPrice comes back as DBNull, and CibShopOrdersByCondition hands it out as 0; the
            // other outputs pass through unchanged. The rows hold one form with code 4.
            Server.Procedure("ProcCibShopOrderFormByCondition_E", "@Condition nvarchar(2000), @Records int output, @AllPrice decimal(18,2) output, @PaidPrice decimal(18,2) output, @PremiumPartPrice decimal(18,2) output, @PaymentSum decimal(18,2) output",
                call => Data.Outputs("@Records", 3, "@AllPrice", 300m, "@PaidPrice", DBNull.Value, "@PremiumPartPrice", 10m, "@PaymentSum", 290m, OrderKit.Forms(4)));
            // ReturnStatus 1 makes UpdateForOrderByOrderId true; the 0 on the next procedure makes
            // OccupyForOrderWhenModify false.
            Server.Procedure("ProcOrderDetailUpdateForOrder", "@FormCode bigint, @HouseCode nvarchar(10), @oper bit", call => new Answer { ReturnStatus = 1 });
            Server.Procedure("ProcOrderFormModifyUpdateForOrder", "@FormCode bigint", call => new Answer { ReturnStatus = 0 });
            Server.Procedure("ProcPointsExchangeCancelByOrder", "@orderid bigint", call => Answer.Affected(1));
            Server.Query("SELECT count(1) FROM AcceptForm T1 WHERE acceptType=2", call => Answer.Scalar(1));
            Server.Procedure("ProcOrderFormUpdateStatusPrintByUnitwork", "@FormCode bigint, @oper nvarchar(50), @ip varchar(20), @rs int output", call => Data.Outputs("@rs", 1));
            // The update reports two rows and ChangeStatus returns true; the same text also
            // carries a log insert, checked further down.
            Server.Query("UPDATE OrderForm SET Status = 8,UpdateTime = getdate() WHERE (Status=6 or Status>=20) and formCode=2012345", call => Answer.Affected(2));
            Server.Query("from View_OrderForm(nolock)  where 1=1", call => OrderKit.Rows(5));
            Server.Query("SELECT *FROM dbo.BatchPick WHERE BatchPickCode=@BatchPickCode", call => Data.One("BatchPickPosition", 1));
            Server.Query("SELECT Top 1 BatchPickCode FROM dbo.BatchPick WHERE FormCode=@FormCode", call => Data.One("BatchPickCode", "BP01"));
            Server.Query("FROM w_vip_order(NOLOCK) WHERE OrderCode = 2012345 AND IsPoint = 1", call => Answer.Scalar(1));
            Server.Query("SELECT COUNT(1) FROM AcceptForm(NOLOCK) WHERE NewFormCode = 2012345", call => Answer.Scalar(0));
            Server.Query("select * from AcceptForm(nolock) where FormCode=@FormCode", call => OrderKit.Rows(6));

            OrderForm dal = new OrderForm();
            int records;
            decimal all, paid, premium, payment;
            Assert.Equal(2012345L, dal.GetOrigOrder(2012346));
            Assert.Equal(0L, dal.GetOrigOrder(2012345));
            Assert.Equal(new[] { 2012346L, 2012347L }, dal.GetChildOrder(2012345));
            Assert.True(dal.ExistsReturnsCode("R001"));
            Assert.False(dal.ExistsChangeOrder("N001"));
            Assert.True(dal.SetConfirmInfo(2012345, "客服A(E01)"));
            Assert.Equal(1L, dal.GetAwards(2012345).First());
            dal.CheckPaidPrice(2012345);
            Assert.Equal(12.5m, dal.GetOnSiteBalance(2012345));
            Assert.Equal(7m, dal.GetOnSiteExchange(2012345));
            Assert.Equal(30m, dal.GetOnSiteReturnCash(2012345));
            // With a limit of 10 the sent query starts with top 10, as asserted later; the
            // overload without a limit reads the same fragment.
            Assert.Equal(2L, dal.GetOneSitePayment(" where 1=1", 10).First());
            Assert.Equal(2L, dal.GetOneSitePayment(" where 1=1").First());
            Assert.Equal("440301199001011234", dal.GetIDCardFromCreditCard(2012345, "20"));
            dal.CheckAutoRedeploy(1, 2012345);
            Assert.Equal(new[] { 2012345L, 2012346L }, dal.GetFormCodesByBatchPickCode("BP01"));
            Assert.True(dal.IsCanPhonePayment("2012345"));
            Assert.Equal("N001", dal.GetNoticeIdByFormId(2012345).First());
            Assert.Equal(2012345L, dal.GetFormIdByNoticeId("N001"));
            Assert.Equal(0L, dal.GetFormIdByNoticeId("N404"));
            Assert.Equal(500, dal.GetUserPoints(2012345));
            Assert.Equal(0, dal.GetUserPointsFromBank(1001));
            Assert.Equal(300, dal.GetOrderPoints(2012345));
            Assert.Equal(3L, dal.GetPrintOrderException("select PrintException from X").First());
            dal.UpdateStatusToCSDeal(2012345);
            // The product code goes in padded with spaces; the recorded request shows it trimmed
            // to P01.
            Assert.False(dal.GetOrderExistsByProductAndStatus(" P01 ", "0101"));
            Assert.Equal(6, dal.GetOrderStausById("2012345"));
            dal.AddDisuseOrder(2012345, -5, 3, "库管");
            Assert.True(dal.IsExistFormCode(2012345));
            Assert.Equal(8m, dal.GetAmt_Red(2012345));
            // The outputs are handed out alongside the rows: 3 records, 300 total, DBNull paid as
            // 0, 10 premium, 290 payment.
            Assert.Equal(4L, dal.CibShopOrdersByCondition(" where 1=1", out records, out all, out paid, out premium, out payment, false).First());
            Assert.Equal(new object[] { 3, 300m, 0m, 10m, 290m }, new object[] { records, all, paid, premium, payment });
            Assert.True(dal.UpdateForOrderByOrderId(2012345, true));
            Assert.False(dal.OccupyForOrderWhenModify(2012345));
            dal.CancelExchangeAwardByOrderId(2012345);
            Assert.True(dal.OnSiteExchangEnd("2012345"));
            Assert.True(dal.UpdateStatusToPrintByUnitwork(2012345, "库管", "10.0.0.1"));
            Assert.True(dal.ChangeStatus(2012345, 8, "库管", "10.0.0.1", "R001"));
            Assert.Equal(5L, dal.OrderBatchPrintSearch("FormCode", " where 1=1").First());
            Assert.Equal(1, dal.GetBatchPickPosition("BP01", "0101").First());
            Assert.Equal("BP01", dal.GetBatchPickCode(2012345, "0101"));
            Assert.True(dal.GetOrderEnjoyVipAreaActivity(2012345));
            Assert.False(dal.IsHaveCorrespondingAccept(2012345));
            Assert.Equal(6L, dal.AcceptOrderQuery(2012345).First());

            // sent returns the first recorded request whose text contains the fragment, so each
            // fragment must be unique among this test's requests, or the check lands on an earlier
            // call.
            Func<string, Request> sent = fragment => Server.Requests.First(x => x.Text.Contains(fragment));
            Assert.Equal("R001", sent("ReturnsCode=@ReturnsCode")["@ReturnsCode"]);
            // Values() yields parameters in declared order, so Take(2) is @FormCode and @Staff and
            // leaves out the @Result output.
            Assert.Equal(new object[] { 2012345L, "客服A(E01)" }, sent("ProcOrderFormConfirmInfoUpdate").Values().Take(2));
            Assert.StartsWith("SELECT  top 10 ", sent("from onsitepayment").Text);
            Assert.Equal(new object[] { 1, 2012345L }, sent("ProcStockRedeployAutoFormCode").Values());
            Assert.Equal(new object[] { "P01", "0101" }, sent("od.productCode=@ProductCode").Values());
            Assert.Equal(new object[] { 2012345L, -5, 3, "库管" }, sent("ProcAddDisuseOrder").Values());
            // This search is routed to the SelnotecQuery database.
            Assert.Equal("SelnotecQuery", sent("ProcCibShopOrderFormByCondition_E").Database);
            // An empty @HouseCode is sent, and the bool argument goes as @oper.
            Assert.Equal(new object[] { 2012345L, "", true }, new[] { "@FormCode", "@HouseCode", "@oper" }.Select(n => sent("ProcOrderDetailUpdateForOrder")[n]));
            // The operator, the address and a log text built around returns code R001 go as
            // parameters; the form code and status are inlined into the SQL, as the next assertion
            // shows.
            Assert.Equal(new object[] { "库管", "10.0.0.1", "拒收入库，入库单号R001" }, sent("UPDATE OrderForm SET Status = 8").Values());
            Assert.Contains("VALUES(2012345,@Oper,@Ip,@LogTxt,getdate(),8,0)", sent("UPDATE OrderForm SET Status = 8").Text);
            Assert.Equal(new object[] { "BP01", "0101" }, sent("BatchPickCode=@BatchPickCode").Values());
            // AcceptOrderQuery sends the form code as a string.
            Assert.Equal("2012345", sent("select * from AcceptForm")["@FormCode"]);
        }

        private void DeclareAwards()
        {
            Server.Procedure("ProcChangedAwardCancelByEdit", "@AutoID int, @Amount int, @Oper nvarchar(50), @IP nvarchar(20), @Result int output", call => Data.Outputs("@Result", 1));
            Server.Procedure("ProcPointsExchangeAward", "@UserID int, @ProductCode nvarchar(50), @Amount int, @Oper nvarchar(50), @IP nvarchar(20), @Result int output", call => Data.Outputs("@Result", 1));
            Server.Procedure("ProcChangedAwardUpdateFormCode", "@ProductCode nvarchar(50), @FormCode bigint, @Flag bit, @Result int output", call => Data.Outputs("@Result", 1));
        }

        [Fact]
        public void EditAwardsCommitsCancelsAndExchangesTogetherRollsBackOnARefusalAndSendsNothingWhenEmpty()
        {
            DeclareAwards();
            // One cancel keyed by 11 with amount 2 and one exchange of A01 for amount 1. The
            // cancel goes first, then the exchange, then the form-code update for that product.
            new OrderForm().EditAwards(2012345, 1001, new Hashtable { { 11, 2 } }, new Hashtable { { "A01", 1 } }, "客服A", "10.0.0.1");

            IReadOnlyList<Request> r = Server.Requests;
            Assert.Equal(new[] { "ProcChangedAwardCancelByEdit", "ProcPointsExchangeAward", "ProcChangedAwardUpdateFormCode" }, r.Select(x => x.Text));
            Assert.Equal(new object[] { 11, 2, "客服A", "10.0.0.1" }, r[0].Values().Take(4));
            Assert.Equal(new object[] { 1001, "A01", 1, "客服A", "10.0.0.1" }, r[1].Values().Take(5));
            Assert.Equal(new object[] { "A01", 2012345L, true }, r[2].Values().Take(3));
            // All three requests run in one transaction, and it commits.
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));

            Server.Clear();
            // With both tables empty, EditAwards sends no request at all.
            new OrderForm().EditAwards(2012345, 1001, new Hashtable(), new Hashtable(), "客服A", "10.0.0.1");
            Assert.Empty(Server.Requests);

            DeclareAwards();
            // The exchange now reports 0, so EditAwards stops and never sends the form-code
            // update; the two requests already sent roll back.
            Server.Procedure("ProcPointsExchangeAward", "@UserID int, @ProductCode nvarchar(50), @Amount int, @Oper nvarchar(50), @IP nvarchar(20), @Result int output", call => Data.Outputs("@Result", 0));
            new OrderForm().EditAwards(2012345, 1001, new Hashtable { { 11, 2 } }, new Hashtable { { "A01", 1 } }, "客服A", "10.0.0.1");
            Assert.Equal(2, Server.Requests.Count);
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));
        }

        /// <summary>
        /// Builds order 2012345 for user 1001 with one order-level promotion, a condition promotion
        /// on the first detail line, one suit, and the freight and VIP flags on. Points come in as
        /// a parameter.
        /// </summary>
        private OrderInfo NewOrder(int points)
        {
            OrderInfo order = new OrderInfo { Id = 2012345, UserID = 1001, UserName = "zs", HouseCode = "0101", PaymentTypeId = "05", PaymentType = "网银", IsFreightFree = true, ContainVipMemberAreaProduct = true, IsPointsEqualFreight = true };
            order.ShipInfo = new OrderShipInfo { Addressee = "张三", TransferId = "01", ReceiveTime = "周末", AreaId = "440305" };
            order.SumInfo.GoodsSum = 199m;
            order.SumInfo.AllPoints = points;
            order.OperatorInfo.CsNameAndNo = "客服A(E01)";
            order.Details = Lines();
            order.Details[0].Promotions = new List<PromotionInfo> { new PromotionInfo("P2", "买一送一", true) };
            order.Promotions.Add(new OrderPromotion(order, new PromotionInfo("P1", "满200减20", false)));
            order.Suits = new List<OrderSuitInfo> { new OrderSuitInfo(order, "S1", "套装", 1, 199m, 219m) };
            return order;
        }

        private void DeclareInsert(int payPointsResult)
        {
            Server.Procedure("ProcOrderFormInsertEx10", "@returnID int output, @FormCode bigint, @UserID int, @Price decimal(18,2), @Points int, @webSource nvarchar(50)", call => Data.Outputs("@returnID", 1));
            Server.Procedure("ProcOrderDetailInsert7", "@lineid bigint output, @FormCode bigint, @ProductCode nvarchar(50), @OrderAmount int, @SellPrice decimal(18,2), @Points int, @PresentPoint int", call => Data.Outputs("@lineid", 71L));
            Server.Query("INSERT INTO OrderPromotion(FormCode,LineID,PromotionId,PromotionName,IsConditionItem)", call => Answer.Affected(2));
            Server.Procedure("ProcOrderSuitInsert", "@FormCode bigint, @SuitRowNo int, @SuitCode nvarchar(50), @SuitName nvarchar(100), @VPrice decimal(18,2), @Price decimal(18,2)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderExCSUpdateFreightFree", "@orderId bigint, @isFreightFree bit", call => Answer.Affected(1));
            Server.Procedure("ProcOrderFormPayPoints", "@rs int output, @formcode bigint, @oper nvarchar(50), @ip nvarchar(20)", call => Data.Outputs("@rs", payPointsResult));
            Server.Procedure("ProcOrderFormPayPointsWriteOffFreight", "@rs int output, @formcode bigint, @oper nvarchar(50), @ip nvarchar(20)", call => Data.Outputs("@rs", 1));
            Server.Query("insert into w_Vip_Order(OrderCode,State,IsPoint,Addtime,History)", call => Answer.Affected(1));
        }

        [Fact]
        public void InsertWritesOrderLinesPromotionsSuitsPointsAndVipInOneUnitOrRollsAllBack()
        {
            DeclareInsert(1);
            OrderInfo order = NewOrder(300);
            // Insert runs inside a unit of work; calling Complete before disposal is what lets it
            // commit.
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                new OrderForm().Insert(order, 1);
                uow.Complete();
            }

            IReadOnlyList<Request> r = Server.Requests;
            // Text commands show as null: the batched promotion insert right after the detail
            // line, and the VIP insert at the end.
            Assert.Equal(new[] { "ProcOrderFormInsertEx10", "ProcOrderDetailInsert7", null, "ProcOrderSuitInsert", "ProcOrderExCSUpdateFreightFree", "ProcOrderFormPayPoints", "ProcOrderFormPayPointsWriteOffFreight", null }, r.Select(x => x.IsProcedure ? x.Text : null));
            // @Price is the goods sum 199, and @isMustReturnMoneyToProductCard is 1, the same
            // value as Insert's second argument.
            Assert.Equal(new object[] { 2012345L, 1001, 199m, 300, 1 }, new[] { "@FormCode", "@UserID", "@Price", "@Points", "@isMustReturnMoneyToProductCard" }.Select(n => r[0][n]));
            Assert.Equal(new object[] { 2012345L, "P01", 2, 99.5m, 5 }, new[] { "@FormCode", "@ProductCode", "@OrderAmount", "@SellPrice", "@Points" }.Select(n => r[1][n]));
            // The @lineid output 71 is written back onto the detail line, and the promotion batch
            // then uses it.
            Assert.Equal(71L, order.Details[0].LineId);
            // Both promotions are inlined into one text command: the order-level one with LineID 0
            // and IsConditionItem 0, the line one with LineID 71 and 1. The detail insert must
            // therefore come first.
            Assert.Equal("INSERT INTO OrderPromotion(FormCode,LineID,PromotionId,PromotionName,IsConditionItem) VALUES(2012345,0,'P1','满200减20',0);INSERT INTO OrderPromotion(FormCode,LineID,PromotionId,PromotionName,IsConditionItem) VALUES(2012345,71,'P2','买一送一',1);", r[2].Text);
            Assert.Equal(new object[] { 2012345L, 1, "S1", "套装", 199m, 219m }, new[] { "@FormCode", "@SuitRowNo", "@SuitCode", "@SuitName", "@VPrice", "@Price" }.Select(n => r[3][n]));
            Assert.Equal(new object[] { 2012345L, true }, r[4].Values());
            // The points procedure gets the order's CsNameAndNo as operator and an empty @ip.
            Assert.Equal(new object[] { 2012345L, "客服A(E01)", "" }, new[] { "@formcode", "@oper", "@ip" }.Select(n => r[5][n]));
            Assert.EndsWith("values(2012345,0,1,getdate(),1)", r[7].Text);
            // Every request shares one transaction id, and all of them commit together.
            Assert.Single(r.Select(x => x.TransactionId).Distinct());
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));

            Server.Clear();
            // ProcOrderFormPayPoints now reports 0.
            DeclareInsert(0);
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                // Insert throws a plain Exception, and the unit of work is disposed without
                // Complete.
                Assert.Throws<Exception>(() => new OrderForm().Insert(NewOrder(300), 1));
            }
            // Nothing after the points procedure is sent, and every earlier write rolls back.
            Assert.Equal("ProcOrderFormPayPoints", Server.Requests.Last().Text);
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));
        }

        [Fact]
        public void ACampaignAuditIsKeptOnlyWhenTheProcedureSaysOne()
        {
            int result = 1;
            // CampaignOrderAuditing returns @Rs as it stands; a 1 commits the transaction and a 2
            // rolls it back.
            Server.Procedure("ProcCampaignOrderAuditing", "@OrderId bigint, @Oper nvarchar(50), @Ip nvarchar(50), @Rs int output", call => Data.Outputs("@Rs", result));

            Assert.Equal(1, new OrderForm().CampaignOrderAuditing(2012345, "客服A", "10.0.0.1"));
            result = 2;
            Assert.Equal(2, new OrderForm().CampaignOrderAuditing(2012345, "客服A", "10.0.0.1"));

            Assert.Equal(new object[] { 2012345L, "客服A", "10.0.0.1" }, Server.Requests[0].Values().Take(3));
            Assert.Equal(TransactionOutcome.Committed, Server.Requests[0].Outcome);
            Assert.Equal(TransactionOutcome.RolledBack, Server.Requests[1].Outcome);
        }
    }
}
