using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    /// <summary>
    /// OrderForm, one test file per source file: this one for OrderForm.cs, OrderFormTests.X.cs for each partial piece OrderForm.X.cs.
    /// </summary>
    public partial class OrderFormTests : StandInTest
    {
        public OrderFormTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>Slots 0..37 of the ProcOrderFormInsertEx* procedures.</summary>
        private const string CreateHead = "issi" + "sssssssss" + "mmbsib" + "ssssssss" + "b" + "ssssss" + "bimm";
        /// <summary>Slots 0..22 of the change, on-site and replacement order procedures.</summary>
        private const string ChangeHead = "smm" + "sssssss" + "b" + "ssss" + "m" + "sssssss";
        private const string Resend = "lm" + "sssss" + "b" + "sssssss" + "iL";
        private const string PayChange = "@formCode bigint, @m decimal(18,2), @diff decimal(18,2) output";
        private const string PayChangeEx = "@formCode bigint, @m decimal(18,2), @IsReturnVirtualAccount bit, @diff decimal(18,2) output";

        /// <summary>
        /// A single line whose product name holds an apostrophe, so the inline detail batch must
        /// double it. SuitCode is empty and Points is 5.
        /// </summary>
        private static List<OrderDetailInfo> Lines()
        {
            return new List<OrderDetailInfo>
            {
                new OrderDetailInfo(null, 0, "P01", "O'Neil衬衫", "件", 2, 99.5m, 0.9m, "XL", false, false, false) { SuitCode = "", Points = 5 },
            };
        }

        /// <summary>
        /// Any statement starting with this column list answers 2 rows affected, standing in for
        /// every line batch in these tests.
        /// </summary>
        private void DeclareDetailBatch()
        {
            Server.Query("INSERT INTO OrderDetail(FormCode,ProductCode,ProductName,Unit,OrderAmount,SellPrice,Discount,Size,SuitCode,SuitRowNo,Points,PresentPoint)", call => Answer.Affected(2));
        }

        [Fact]
        public void OrdersAreCreatedNewFromOldResentAndOnSite()
        {
            // CreateHead has 38 letters for slots 0..37, so four added letters make slots 38..41
            // and the id returns through the last, @p41. The other overloads follow the same
            // count: 44 letters with @p43, 43 with @p42, and 6 with @p5.
            Server.Procedure("ProcOrderFormInsertEx5", OrderKit.Sig(CreateHead + "sliL"), call => Data.Outputs("@p41", 3001L));
            Server.Procedure("ProcOrderFormInsertEx7", OrderKit.Sig(CreateHead + "sliiiL"), call => Data.Outputs("@p43", 3002L));
            Server.Procedure("ProcOrderFormInsertEx_a", OrderKit.Sig(CreateHead + "isliL"), call => Data.Outputs("@p42", 3003L));
            Server.Procedure("ProcOrderFormCreateByOld", OrderKit.Sig("ilsssL"), call => Data.Outputs("@p5", 3004L));
            Server.Procedure("ProcOrderFormInsertResent2", OrderKit.Sig(Resend), call => Data.Outputs("@p16", 3005L));
            Server.Procedure("ProcOrderFormInsertChange4", OrderKit.Sig(ChangeHead + "L"), call => Data.Outputs("@p23", 3006L));
            Server.Procedure("ProcOrderFormInsertChange2", OrderKit.Sig(ChangeHead + "L"), call => Data.Outputs("@p23", 3007L));
            Server.Procedure("ProcOrderFormPayChange", PayChange, call => Data.Outputs("@diff", -12.5m));
            DeclareDetailBatch();

            OrderForm dal = new OrderForm();
            // The three Create overloads differ only in trailing arguments. The second appends 1
            // and 300, and the third puts 300 after the 20, ahead of the area code.
            Assert.Equal(3001L, dal.Create(1001, "zs", "张三", 0, "张三", "广东", "深圳市", "南山区", "科技园1号", "518000", "0755-1", "138", "01", 10m, 5m, true, "周末", 0, true, "公司", "服装", "", "", "备注", "a@b.c", "05", "网银", false, "", "E01", "客服A", "0101", "M01", "快递", true, 7, 199m, 20m, "440305", 2012345L, 1));
            Assert.Equal(3002L, dal.Create(1001, "zs", "张三", 0, "张三", "广东", "深圳市", "南山区", "科技园1号", "518000", "0755-1", "138", "01", 10m, 5m, true, "周末", 0, true, "公司", "服装", "", "", "备注", "a@b.c", "05", "网银", false, "", "E01", "客服A", "0101", "M01", "快递", true, 7, 199m, 20m, "440305", 2012345L, 1, 1, 300));
            Assert.Equal(3003L, dal.Create(1001, "zs", "张三", 0, "张三", "广东", "深圳市", "南山区", "科技园1号", "518000", "0755-1", "138", "01", 10m, 5m, true, "周末", 0, true, "公司", "服装", "", "", "备注", "a@b.c", "05", "网银", false, "", "E01", "客服A", "0101", "M01", "快递", true, 7, 199m, 20m, 300, "440305", 2012345L, 1));
            Assert.Equal(3004L, dal.CreateByOld(1, 2012345, "E01", "客服A", "10.0.0.1"));
            // This OrderInfo form of CreateResendOrder is expected to write the new id back into
            // resent.Id rather than return it.
            OrderInfo resent = new OrderInfo { HouseCode = "0101", Details = Lines() };
            resent.SumInfo.GoodsSum = 199m;
            resent.ShipInfo = new OrderShipInfo { TransferId = "01", TransferWay = "快递", Phone = "0755-1", MobilePhone = "138", ReceiveTime = "周末", CallBefore = true, Comment = "补发", Addressee = "张三", Address = "科技园1号", Postalcode = "518000", ExpressCompanyId = 7 };
            dal.CreateResendOrder(2012345, resent, "E01", "客服A");
            Assert.Equal(3005L, resent.Id);
            Assert.Equal(3005L, dal.CreateResendOrder(2012345, 199m, "01", "快递", "0755-1", "138", "周末", true, "补发", "张三", "科技园1号", "518000", "E01", "客服A", "0101", 7, Lines()));
            decimal diff;
            Assert.Equal(3006L, dal.CreateOnSiteOrder("N001", 199m, 10m, "01", "快递", "05", "网银", "0755-1", "138", "周末", true, "现场", "张三", "科技园1号", "518000", 5m, "E01", "客服A", "0101", "广东", "深圳市", "南山区", "440305", Lines(), out diff));
            Assert.Equal(3007L, dal.CreateChangeOrder("N002", 199m, 10m, "01", "快递", "05", "网银", "0755-1", "138", "周末", true, "改派", "张三", "科技园1号", "518000", 5m, "E01", "客服A", "0101", "广东", "深圳市", "南山区", "440305", Lines(), out diff));
            Assert.Equal(-12.5m, diff);

            // Requests: 0 to 3 are the creates and the copy, 4 and 5 the first resend and its
            // lines, and 6 and 7 the second. 8 and 9 are the on-site order and its lines, and 10
            // to 12 the change order, its lines and its pay change.
            IReadOnlyList<Request> r = Server.Requests;
            // Samples the slots: user id and name at 0 and 1, the transfer price at 13, the flag
            // at 15 and the five trailing values at 36 to 40.
            Assert.Equal(new object[] { 1001, "zs", 10m, true, 199m, 20m, "440305", 2012345L, 1 }, new[] { 0, 1, 13, 15, 36, 37, 38, 39, 40 }.Select(i => r[0].Values()[i]));
            Assert.Equal(new object[] { 1, 300 }, r[1].Values().Skip(41).Take(2));
            Assert.Equal(new object[] { 300, "440305", 2012345L, 1 }, r[2].Values().Skip(38).Take(4));
            Assert.Equal(new object[] { 1, 2012345L, "E01", "客服A", "10.0.0.1" }, r[3].Values().Take(5));
            Assert.Equal(new object[] { 2012345L, 199m, "01", "快递", "0755-1", "138", "周末", true, "补发", "张三", "科技园1号", "518000", "E01", "客服A", "0101", 7 }, r[4].Values().Take(16));
            // The line batch inlines the new id 3005 and the doubled apostrophe, then the empty
            // SuitCode, a SuitRowNo of 0, Points 5 and a PresentPoint of 0.
            Assert.Contains("VALUES(3005,'P01','O''Neil衬衫','件',2,99.5,0.9,'XL','',0,5,0)", r[5].Text);
            Assert.Contains("OrderDetail.FormCode='3005'", r[5].Text);
            Assert.Equal(r[4].TransactionId, r[5].TransactionId);
            Assert.Equal(new object[] { "N002", 199m, 10m, "01", "快递", "05", "网银", "0755-1", "138", "周末", true, "改派", "张三", "科技园1号", "518000", 5m, "E01", "客服A", "0101", "广东", "深圳市", "南山区", "440305" }, r[10].Values().Take(23));
            // The pay change gets the new id and 209, which is the price 199 plus the transfer
            // price 10. Only the change order is followed by a pay change here.
            Assert.Equal(new object[] { 3007L, 209m }, r[12].Values().Take(2));
            // The change order's insert, lines and pay change share one transaction, and every
            // request from the first resend on is committed.
            Assert.Single(r.Skip(10).Select(x => x.TransactionId).Distinct());
            Assert.All(r.Skip(4), x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }

        [Fact]
        public void AChangeOnSiteOrResendOrderWhoseLinesFailIsRolledBackAndRethrows()
        {
            // Every line batch fails with error 2627, so each method must undo the order it
            // already wrote and let the exception out.
            Server.Procedure("ProcOrderFormInsertChange4", OrderKit.Sig(ChangeHead + "L"), call => Data.Outputs("@p23", 3006L));
            Server.Procedure("ProcOrderFormInsertChange2", OrderKit.Sig(ChangeHead + "L"), call => Data.Outputs("@p23", 3007L));
            Server.Procedure("ProcOrderFormInsertResent2", OrderKit.Sig(Resend), call => Data.Outputs("@p16", 3005L));
            Server.Query("INSERT INTO OrderDetail(FormCode", call => Answer.Fail(2627, "Violation of PRIMARY KEY constraint 'PK_OrderDetail'."));

            decimal diff;
            Assert.Equal(2627, Assert.Throws<SqlException>(() => new OrderForm().CreateOnSiteOrder("N001", 199m, 10m, "01", "快递", "05", "网银", "0755-1", "138", "周末", true, "现场", "张三", "科技园1号", "518000", 5m, "E01", "客服A", "0101", "广东", "深圳市", "南山区", "440305", Lines(), out diff)).Number);
            Assert.Equal(2627, Assert.Throws<SqlException>(() => new OrderForm().CreateChangeOrder("N002", 199m, 10m, "01", "快递", "05", "网银", "0755-1", "138", "周末", true, "改派", "张三", "科技园1号", "518000", 5m, "E01", "客服A", "0101", "广东", "深圳市", "南山区", "440305", Lines(), out diff)).Number);
            Assert.Equal(2627, Assert.Throws<SqlException>(() => new OrderForm().CreateResendOrder(2012345, 199m, "01", "快递", "0755-1", "138", "周末", true, "补发", "张三", "科技园1号", "518000", "E01", "客服A", "0101", 7, Lines())).Number);

            // Each method stops after the failing batch: one procedure, then one inline request,
            // and no pay change.
            Assert.Equal(new[] { "ProcOrderFormInsertChange4", null, "ProcOrderFormInsertChange2", null, "ProcOrderFormInsertResent2", null }, Server.Requests.Select(x => x.IsProcedure ? x.Text : null));
            // Every request ends rolled back, including the order inserts that had succeeded.
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));
        }

        private void DeclareReplacement()
        {
            // ChangeHead plus three letters gives 26 slots, with the id returning through @p25.
            // Slots 23 and 24 carry the back and cancel points.
            Server.Procedure("ProcOrderFormInsertChange3", OrderKit.Sig(ChangeHead + "iiL"), call => Data.Outputs("@p25", 3008L));
            // The refund procedure answers a difference of 15 with an empty table. The other
            // answers only rows of amounts and directions, with no @diff.
            Server.Procedure("ProcOrderFormPayChangeEx1", PayChangeEx, call => Data.Outputs("@diff", 15m, Data.Table("UserId,Amount,Formcode,PaymentTypeID,Remark,Direction")));
            // The no-refund path is expected to report 30 from these rows: 50 with direction true
            // less 20 with direction false, while the row lacking an amount adds nothing.
            Server.Procedure("ProcOrderFormPayChangeEx2", PayChangeEx, call => Answer.Rows(Data.Table("Amount,Direction", Data.Row(50m, true), Data.Row(20m, false), Data.Row(null, true))));
            DeclareDetailBatch();
        }

        private static long Replace(bool allowRefund, out decimal diff)
        {
            // Back points 30 and cancel points 10 follow the lines, and allowRefund decides which
            // pay-change procedure runs.
            return new OrderForm().CreateReplacementOrder("R001", 199m, 10m, "01", "快递", "05", "网银", "0755-1", "138", "周末", true, "换货", "张三", "科技园1号", "518000", 5m, "E01", "客服A", "0101", "广东", "深圳市", "南山区", "440305", true, Lines(), out diff, allowRefund, 30, 10);
        }

        [Fact]
        public void AReplacementOrderRefundsOnlyWhenAllowedInTheSameTransaction()
        {
            DeclareReplacement();

            decimal diff;
            Assert.Equal(3008L, Replace(true, out diff));
            Assert.Equal(15m, diff);
            Assert.Equal(3008L, Replace(false, out diff));
            Assert.Equal(30m, diff);

            IReadOnlyList<Request> r = Server.Requests;
            // A refund-allowed call goes to ProcOrderFormPayChangeEx1 and a refused one to
            // ProcOrderFormPayChangeEx2, each after its line batch.
            Assert.Equal(new[] { "ProcOrderFormInsertChange3", null, "ProcOrderFormPayChangeEx1", "ProcOrderFormInsertChange3", null, "ProcOrderFormPayChangeEx2" }, r.Select(x => x.IsProcedure ? x.Text : null));
            Assert.Equal(new object[] { "R001", 199m, 30, 10 }, new[] { 0, 1, 23, 24 }.Select(i => r[0].Values()[i]));
            // The third pay-change value carries allowRefund, and the amount 209 is again 199 plus
            // 10.
            Assert.Equal(new object[] { 3008L, 209m, true }, r[2].Values().Take(3));
            Assert.Equal(new object[] { 3008L, 209m, false }, r[5].Values().Take(3));
            // The first call's insert, lines and pay change share one transaction, and all six
            // requests commit.
            Assert.Single(r.Take(3).Select(x => x.TransactionId).Distinct());
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }

        [Fact]
        public void AReplacementOrderInAUnitOfWorkWritesOrderAndLinesTogether()
        {
            // This overload calls ProcOrderFormInsertChange5 with named parameters, so the test
            // reads them by name rather than by slot.
            Server.Procedure("ProcOrderFormInsertChange5", "@ReturnsCode nvarchar(50), @Price decimal(18,2), @transferPrice decimal(18,2), @transferID nvarchar(10), @transferWay nvarchar(50), @paymentTypeID nvarchar(10), @paymentType nvarchar(50), @phone nvarchar(30), @mobilePhone nvarchar(30), @receiveTime nvarchar(50), @callBefore bit, @remark nvarchar(200), @addressee nvarchar(50), @address nvarchar(200), @postalcode nvarchar(10), @premiumPartPrice decimal(18,2), @csNO nvarchar(20), @csName nvarchar(50), @housecode nvarchar(10), @province nvarchar(50), @city nvarchar(50), @area nvarchar(50), @areaId nvarchar(20), @backPoint int, @CancelPoint int, @returnID bigint output",
                call => Data.Outputs("@returnID", 3009L));
            // The pay change answers nothing, so this test asserts no difference.
            Server.Procedure("ProcOrderFormPayChangeEx", PayChangeEx, call => Answer.Empty);
            DeclareDetailBatch();

            decimal diff;
            long id = new OrderForm().CreateReplacementOrder("R001", 199m, 10m, "01", "快递", "05", "网银", "0755-1", "138", "周末", true, "换货", "张三", "科技园1号", "518000", 5m, "E01", "客服A", "0101", "广东", "深圳市", "南山区", "440305", false, Lines(), 30, 10, out diff);

            Assert.Equal(3009L, id);
            Request insert = Server.Requests.Single(x => x.Text == "ProcOrderFormInsertChange5");
            Assert.Equal(new object[] { "R001", 30, 10 }, new[] { insert["@ReturnsCode"], insert["@backPoint"], insert["@CancelPoint"] });
            // The line batch is the last request. It carries the id 3009 from @returnID and
            // commits in the same transaction as the insert.
            Request lines = Server.Requests.Last();
            Assert.Contains("VALUES(3009,'P01'", lines.Text);
            Assert.Equal(insert.TransactionId, lines.TransactionId);
            Assert.Equal(TransactionOutcome.Committed, lines.Outcome);
        }
    }
}
