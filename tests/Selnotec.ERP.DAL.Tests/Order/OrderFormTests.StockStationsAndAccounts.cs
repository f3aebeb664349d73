/*
 * Tests that the procedure-backed OrderForm members, covering paging, stock lists, header updates,
 * releases, refunds, stations, daily accounts and the auto lists, pass their arguments to the
 * right procedure and read back its outputs and rows. The number given to each OrderKit.Rows stub
 * reappears as the first item the method returns, which tells which procedure answered. A second
 * test covers the text queries, checking how each builds its SQL and parameters from codes, dates
 * and region filters. Both tests index Server.Requests by call position.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public partial class OrderFormTests
    {
        /// <summary>
        /// Each letter stands for one argument of the long Modify call below, in order. They trace
        /// as one long code, ten strings, two decimals, two bools, six strings, a bool, four
        /// strings, an int, two decimals, a string and an int. The Ex5 signature appends two ints
        /// for the overload with two extra trailing arguments.
        /// </summary>
        private const string UpdateEx = "l" + "ssssssssss" + "mmbb" + "ssssss" + "b" + "ssss" + "imms" + "i";

        [Fact]
        public void OrdersAreModifiedReleasedRefundedStationedAndListedForStock()
        {
            // Every output parameter is scripted, and the test checks each against the matching
            // out argument of PagingByCondition.
            Server.Procedure("ProcOrderFormPagingByConditionSumPriceEx", "@Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output, @Pages int output, @AllPrice decimal(18,2) output, @GoodsPrice decimal(18,2) output, @Returns int output, @Changes int output",
                call => Data.Outputs("@Records", 41, "@Pages", 3, "@AllPrice", 999m, "@GoodsPrice", 900m, "@Returns", 2, "@Changes", 1, OrderKit.Forms(1)));
            Server.Procedure("ProcOrderFormGetOutstockByStatus", "@Status int, @HouseCode nvarchar(10)", call => OrderKit.Rows(2));
            Server.Procedure("ProcOrderFormGetOutstockByStatusTransfer", "@Index int, @Status int, @HouseCode nvarchar(10), @SendHouseSign int, @TransferStatus int", call => OrderKit.Rows(3));
            Server.Procedure("ProcOrderFormGetByOutStockCode", "@OutStockCode nvarchar(50)", call => OrderKit.Rows(4));
            Server.Procedure("ProcOrderFormStockListByCondition", "@Condition nvarchar(2000), @Fields nvarchar(1000)", call => OrderKit.Rows(5));
            Server.Procedure("ProcOrderFormStockListByConditionForRePrint", "@Condition nvarchar(2000), @Fields nvarchar(1000)", call => OrderKit.Rows(6));
            Server.Procedure("ProcOrderFormListForChinaPostPrint", "@FormId bigint, @OutStockId nvarchar(50), @HouseId nvarchar(10), @BatchNo nvarchar(50)", call => OrderKit.Rows(7));
            Server.Procedure("ProcOrderFormUpdateEx3", OrderKit.Sig(UpdateEx), call => Answer.Affected(1));
            Server.Procedure("ProcOrderFormUpdateEx5", OrderKit.Sig(UpdateEx + "ii"), call => Answer.Affected(1));
            Server.Procedure("ProcOrderFormUpdateTransferPrice", "@FormCode bigint, @Price decimal(18,2)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderDetailReleaseForOrderEx1", "@FormCode bigint, @oper nvarchar(50), @ip nvarchar(20), @remark nvarchar(200), @zouFeiSource int, @rs bit output", call => Data.Outputs("@rs", true));
            Server.Procedure("ProcOrderFormRefundment", "@FormCode bigint, @Price decimal(18,2), @Oper nvarchar(50), @IP nvarchar(20), @Remark nvarchar(200), @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderFormPriceSum", "@Begin datetime, @End datetime, @ComID int, @StationID int, @Orders int output, @Total decimal(18,2) output, @Paid decimal(18,2) output", call => Data.Outputs("@Orders", 5, "@Total", 500m, "@Paid", 300m));
            Server.Procedure("ProcOrderFormNeedInvoice", "@Begin datetime, @End datetime, @Sent int", call => OrderKit.Rows(8));
            Server.Procedure("ProcOrderFormAutoStock", "@Begin datetime, @End datetime", call => OrderKit.Rows(9));
            Server.Procedure("ProcOrderFormChangeMeida", "@FormCode bigint, @MediaCode nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderFormUpdateStationEx", "@FormCode bigint, @StationID int, @Log nvarchar(200), @Oper nvarchar(50), @IP nvarchar(20), @IsDelivered bit, @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderFormUpdateStationByStation", "@FormCode bigint, @StationID int, @Oper nvarchar(50), @IP nvarchar(20), @Result bit output", call => Data.Outputs("@Result", false));
            Server.Procedure("ProcDisuseOrderViewEx", "@Begin datetime, @End datetime, @DisuseType int, @FlowType int, @Condition nvarchar(2000)", call => OrderKit.Rows(10));
            Server.Procedure("ProcOrderFormAutoCancel", "@FormCode bigint, @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderFormAutoValidEx", "@FormCode bigint, @Result int output", call => Data.Outputs("@Result", 2));
            Server.Procedure("ProcOrderFormBuildUser", "@FormCode bigint, @UserID int output", call => Data.Outputs("@UserID", 1001));
            // Each list stub answers with one column holding its own procedure name, so each list
            // method's first item names the procedure that served it.
            foreach (string proc in new[] { "ProcOrderFormAutoCancelList", "ProcOrderFormAutoRemindList", "ProcOrderFormAutoValidList", "ProcOrderFormNoStockList", "ProcOrderFormBuildUserList" })
            {
                string name = proc;
                Server.Procedure(name, "", call => Data.One("Proc", name));
            }
            Server.Procedure("ProcOrderFormUpdateNoStock", "", call => Answer.Affected(1));
            Server.Procedure("ProcGetDailyAccount", "@StationID int, @IsCOD int, @IsMainHouse int, @DeliverTime nvarchar(20)", call => OrderKit.Rows(11));
            Server.Procedure("ProcGetDailyAccountEx", "@StationID int, @IsCOD int, @IsMainHouse int, @HouseCode nvarchar(10), @DeliverTime nvarchar(20)", call => OrderKit.Rows(12));
            Server.Procedure("ProcOrderFormUpdateWaitRedeploy", "@HouseCode nvarchar(10)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderFormWaitRedeployList", "@HouseCode nvarchar(10)", call => OrderKit.Rows(13));
            Server.Procedure("ProcCardExpList", "@FormCode bigint", call => OrderKit.Rows(14));

            OrderForm dal = new OrderForm();
            DateTime day = new DateTime(2026, 12, 1);
            int records, pages, returns, changes, orders;
            decimal all, goods, total, paid;
            Assert.Equal(1L, dal.PagingByCondition(" where 1=1", 20, 1, out records, out pages, out all, out goods, out returns, out changes).First());
            Assert.Equal(new object[] { 41, 3, 999m, 900m, 2, 1 }, new object[] { records, pages, all, goods, returns, changes });
            Assert.Equal(2L, dal.GetOutstockByStatus(2, "0101").First());
            Assert.Equal(3L, dal.GetSendByStatus(1, 2, "0101", 0, 1).First());
            Assert.Equal(4L, dal.GetByOutStock("O001").First());
            Assert.Equal(5L, dal.ListForStockByCondition(" where 1=1", "FormCode").First());
            Assert.Equal(6L, dal.ListForRePrint(" where 1=1", "FormCode").First());
            // The third argument, B01, goes to @BatchNo and the fourth, 0101, goes to @HouseId, as
            // r[6] confirms. The procedure's parameters come in the opposite order.
            Assert.Equal(7L, dal.ListForChinaPostPrint(2012345, "O001", "B01", "0101").First());
            // The shorter overload goes to ProcOrderFormUpdateEx3. Adding the trailing 1 and 300
            // selects ProcOrderFormUpdateEx5.
            dal.Modify(2012345, "张三", "广东", "深圳市", "南山区", "科技园1号", "518000", "0755-1", "138", "01", "快递", 10m, 5m, true, false, "公司", "服装", "", "", "备注", "a@b.c", false, "", "05", "网银", "0101", 7, 199m, 20m, "440305", 0);
            dal.Modify(2012345, "张三", "广东", "深圳市", "南山区", "科技园1号", "518000", "0755-1", "138", "01", "快递", 10m, 5m, true, false, "公司", "服装", "", "", "备注", "a@b.c", false, "", "05", "网银", "0101", 7, 199m, 20m, "440305", 0, 1, 300);
            dal.UpdateTransferPrice(2012345, 15m);
            Assert.True(dal.ReleaseForOrder(2012345, "客服A", "10.0.0.1", "作废", 2));
            Assert.True(dal.Refundment(2012345, 50m, "财务", "10.0.0.1", "退款"));
            dal.PriceStat(day, day.AddDays(1), 7, 9, out orders, out total, out paid);
            Assert.Equal(new object[] { 5, 500m, 300m }, new object[] { orders, total, paid });
            Assert.Equal(8L, dal.GetNeedInvoice(day, day, 1).First());
            Assert.Equal(9L, dal.GetAutoStock(day, day).First());
            dal.ChangeMeida(2012345, "M02");
            Assert.True(dal.SetStation(2012345, 9, "分站", "调度", "10.0.0.1", true));
            // The false return mirrors the scripted @Result false, so the bit output passes
            // straight through.
            Assert.False(dal.SetStationByStation(2012345, 9, "调度", "10.0.0.1"));
            Assert.Equal(10L, dal.GetDisuseOrder(day, day, 1, 3, " and 1=1").First());
            Assert.Equal("ProcOrderFormAutoCancelList", dal.AutoCancelList().First());
            Assert.True(dal.AutoCancel(2012345));
            Assert.Equal("ProcOrderFormAutoRemindList", dal.AutoRemindList().First());
            Assert.Equal("ProcOrderFormAutoValidList", dal.AutoValidList().First());
            Assert.Equal(2, dal.AutoValid(2012345));
            Assert.Equal(11L, dal.ListForDailyAccount(9, 1, 0, "2026-12-01").First());
            Assert.Equal(12L, dal.ListForDailyAccount(9, 1, 0, "2026-12-01", "0101").First());
            dal.UpdateWaitRedeploy("0101");
            // ListWaitRedeploy and ListNoStock hand back an open reader. The test reads one row
            // and disposes it before the next call.
            using (SqlDataReader reader = dal.ListWaitRedeploy("0101"))
            {
                Assert.True(reader.Read());
            }
            using (SqlDataReader reader = dal.ListNoStock())
            {
                Assert.True(reader.Read());
            }
            dal.UpdateNoStock();
            Assert.Equal(14L, dal.GetCardExp(2012345).First());
            Assert.Equal(1001, dal.BuildUser(2012345));
            Assert.Equal("ProcOrderFormBuildUserList", dal.BuildUserList().First());

            IReadOnlyList<Request> r = Server.Requests;
            // r[2] is GetSendByStatus. Its arguments pass in call order to @Index, @Status,
            // @HouseCode, @SendHouseSign and @TransferStatus.
            Assert.Equal(new object[] { 1, 2, "0101", 0, 1 }, r[2].Values());
            Assert.Equal(new object[] { 2012345L, "O001", "0101", "B01" }, new[] { r[6]["@FormId"], r[6]["@OutStockId"], r[6]["@HouseId"], r[6]["@BatchNo"] });
            // Traced against the signature: index 11 is the first decimal (10), indices 13 and 14
            // are the two bools, 25 is the house code 0101, 26 the int 7, 27 and 28 the decimals
            // 199 and 20, 29 the area 440305, and 30 the last int.
            Assert.Equal(new object[] { 2012345L, "张三", 10m, true, false, "0101", 7, 199m, 20m, "440305", 0 }, new[] { 0, 1, 11, 13, 14, 25, 26, 27, 28, 29, 30 }.Select(i => r[7].Values()[i]));
            // Values past index 31 of the Ex5 call are the two extra arguments, 1 and 300.
            Assert.Equal(new object[] { 1, 300 }, r[8].Values().Skip(31));
            Assert.Equal(new object[] { 2012345L, "客服A", "10.0.0.1", "作废", 2 }, r[10].Values().Take(5));
            Assert.Equal(new object[] { 2012345L, 50m, "财务", "10.0.0.1", "退款" }, r[11].Values().Take(5));
            Assert.Equal(new object[] { day, day.AddDays(1), 7, 9 }, r[12].Values().Take(4));
            Assert.Equal(new object[] { 2012345L, 9, "分站", "调度", "10.0.0.1", true }, r[16].Values().Take(6));
            // GetDisuseOrder runs on the SelnotecQuery database, unlike the calls before it.
            Assert.Equal("SelnotecQuery", r[18].Database);
            Assert.Equal(new object[] { day, day, 1, 3, " and 1=1" }, r[18].Values());
            Assert.Equal(new object[] { 9, 1, 0, "0101", "2026-12-01" }, new[] { "@StationID", "@IsCOD", "@IsMainHouse", "@HouseCode", "@DeliverTime" }.Select(n => r[25][n]));
        }

        [Fact]
        public void TheTextQueriesTakeCodesAsParametersAndTheInvoiceListItsTypeAndRegion()
        {
            // The stub returns 2 only when the text filters with statusID in. ListAllStatusHouse
            // therefore adds that filter, and ListAllStatus does not.
            Server.Query("Select StatusID,StatusName From OrderStatus", call => Data.One("StatusID", call.Text.Contains("statusID in") ? 2 : 0));
            Server.Query("from OrderForm where needinvoice=1", call => OrderKit.Rows(1));
            Server.Query("update OrderForm set SysInvoiceNo='1' where FormCode=2012345", call => Answer.Affected(1));
            Server.Query("where ( DistributeStatus is null or DistributeStatus=0) and f.status>-1 and f.FormCode=2012345", call => Data.One("HouseCode", "0101"));
            Server.Query("inner join ExpressCompany c2(nolock) on a.ExpressCompanyID=c2.ExpressCompanyID", call => OrderKit.Rows(2));
            Server.Query("select v.*,s.Price as TotalPrice from View_OrderForm v", call => OrderKit.Rows(3));
            Server.Query("WHERE do.DispatchStation = ec.ExpressCompanyID AND of1.FormCode = do.FormCode AND do.FormCode = @FormCode", call => OrderKit.Rows(4));
            // Only a status=5 condition gets a sum. Other conditions get DBNull, which
            // SumPriceByCondition returns as 0.
            Server.Query("select sum(Price+TransferPrice+AdditionalPrice) from OrderForm", call => Answer.Scalar(call.Text.Contains("status=5") ? (object)88m : DBNull.Value));
            Server.Query("IsOwn from OrderForm f,ExpressCompany c", call => OrderKit.Rows(5));
            Server.Query("LEFT JOIN UserSourceType s ON u.Source=s.Source", call => OrderKit.Rows(6));

            OrderForm dal = new OrderForm();
            DateTime day = new DateTime(2026, 12, 1);
            Assert.Equal(0, dal.ListAllStatus().First());
            Assert.Equal(2, dal.ListAllStatusHouse().First());
            // The third argument picks the status filter: 0 gives status>1 and status<5, 1 gives
            // status=5, and 2 adds none. Only the most specific non-empty region becomes a
            // parameter, in the order area, city, province.
            Assert.Equal(1L, dal.GetNeedInvoice(day, day, 0, "广东", "深圳市", "南山区").First());
            dal.GetNeedInvoice(day, day, 1, "广东", "深圳市", "");
            dal.GetNeedInvoice(day, day, 2, "广东", "", "");
            dal.GetNeedInvoice(day, day, 2, "", "", "");
            dal.SetInvoiced(2012345);
            using (SqlDataReader reader = dal.ViewDistribute(2012345))
            {
                Assert.True(reader.Read());
            }
            Assert.Equal(2L, dal.SearchDistributed(" where f.Status=2").First());
            Assert.Equal(3L, dal.GetCancelledAfterPrint(day, day.AddDays(1)).First());
            Assert.Equal(4L, dal.GetDisuseOrderByFormCode("2012345").First());
            Assert.Equal(88m, dal.SumPriceByCondition(" where status=5"));
            Assert.Equal(0m, dal.SumPriceByCondition(" where status=9"));
            Assert.Equal(5L, dal.ListForGatheringByCodeString("'2012345',2012346").First());
            Assert.Equal(6L, dal.ListForGatheringByOrderNumber("2012345").First());

            IReadOnlyList<Request> r = Server.Requests;
            // The delivery date is written into the text in sortable format, not passed as a
            // parameter.
            Assert.Contains(string.Format("datediff(d,DeliverTime,'{0:s}')<=0", day), r[2].Text);
            Assert.EndsWith(" and status>1 and status<5  and (SysInvoiceNo is null or len(SysInvoiceNo)=0) AND Area=@Area", r[2].Text);
            Assert.Equal(new object[] { "南山区" }, r[2].Values());
            Assert.EndsWith(" and status=5  and (SysInvoiceNo is null or len(SysInvoiceNo)=0) AND City=@City", r[3].Text);
            Assert.EndsWith(">=0   AND Province=@Province", r[4].Text);
            Assert.Equal(new object[] { "广东" }, r[4].Values());
            // With every region empty, no region clause and no parameters are added.
            Assert.EndsWith(">=0  ", r[5].Text);
            Assert.Empty(r[5].Parameters);
            Assert.EndsWith(" where f.Status=2", r[8].Text);
            // Both bounds of the cancelled-after-print window are also written into the text.
            Assert.Contains(string.Format("s.CreateTime>='{0:s}' and s.CreateTime<='{1:s}'", day, day.AddDays(1)), r[9].Text);
            // GetDisuseOrderByFormCode passes the code as a string parameter and reads from
            // SelnotecQuery.
            Assert.Equal("2012345", r[10]["@FormCode"]);
            Assert.Equal("SelnotecQuery", r[10].Database);
            // The code string '2012345',2012346 is split into one parameter per code. The quotes
            // are stripped, and each value is sent as a long.
            Assert.Contains("FormCode in (@FormCode0,@FormCode1) order by", r[13].Text);
            Assert.Equal(new object[] { 2012345L, 2012346L }, r[13].Values());
            Assert.Contains("where  FormCode in (@FormCode0)", r[14].Text);
        }
    }
}
