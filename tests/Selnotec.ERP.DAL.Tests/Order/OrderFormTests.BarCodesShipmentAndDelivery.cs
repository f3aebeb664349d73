/*
 * Covers OrderForm's bar code, shipment report, express list, warehouse status, deliverer and
 * delivery report methods. Warehouse and delivery procedures are registered with their signatures
 * and canned outputs, and the methods are called in a fixed sequence. The assertions then read
 * Server.Requests by position, so adding or reordering a call shifts every later index. The last
 * test drives methods that build SQL text. It checks how numeric and string criteria are inlined,
 * how quotes are doubled, which filters a company or deliverer adds, and when nothing is sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public partial class OrderFormTests
    {
        /// <summary>
        /// Each call sends one request, so indexes run 0 to 3 for status and bar codes, 4 to 7 for
        /// shipment reports, 8 to 14 for lists, 15 to 18 for status changes and stats, and 19 to 21
        /// for delivery updates.
        /// </summary>
        [Fact]
        public void AnOrderMovesThroughWarehouseAndDeliveryProcedures()
        {
            // Shared leading parameter lists; the daily shipment variants extend the shipment list
            // with @Days.
            const string ListFour = "@Condition nvarchar(2000), @Oper nvarchar(50), @IP nvarchar(20), @Remark nvarchar(200)";
            const string Shipment = "@Condition nvarchar(2000), @OperateType nvarchar(20), @Start nvarchar(30), @End nvarchar(30)";
            // GetStatus returns the @Exists flag and hands @Status and @StatusName out.
            Server.Procedure("ProcOrderFormGetStatus", "@FormCode bigint, @Status int output, @StatusName nvarchar(50) output, @Exists bit output", call => Data.Outputs("@Status", 2, "@StatusName", "待打印", "@Exists", true));
            Server.Procedure("ProcOrderBarCodeInsert", "@BarCode nvarchar(50), @FormCode bigint, @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderBarCodeDel", "@BarCode nvarchar(50), @FormCode bigint", call => Answer.Affected(1));
            Server.Procedure("ProcOrderBarCodeViewByBarCode", "@BarCode nvarchar(50)", call => Answer.Scalar(2012345L));
            Server.Procedure("ProcGetShipmentDelivery", Shipment, call => OrderKit.Rows(1));
            Server.Procedure("ProcGetShipmentDeliveryWuZhou", Shipment, call => OrderKit.Rows(2));
            Server.Procedure("ProcGetShipmentDeliveryDailyEx2", Shipment + ", @Days int", call => OrderKit.Rows(3));
            Server.Procedure("ProcGetShipmentDeliveryDailyWuZhou2", Shipment + ", @Days int", call => OrderKit.Rows(4));
            Server.Procedure("ProcOrderFormListForExpressCompanyEx", ListFour + ", @CompanyID int, @AccountTime datetime, @PageType int", call => OrderKit.Rows(5));
            Server.Procedure("ProcOrderFormListForExpressCompanyExByBatch", "@BatchNo nvarchar(50), " + ListFour + ", @AccountTime datetime, @PageType int", call => OrderKit.Rows(6));
            Server.Procedure("ProcOrderFormListForExpressCompanyExBySendMail", "@BatchNo nvarchar(50), @Condition nvarchar(2000), @PageType int", call => OrderKit.Rows(7));
            Server.Procedure("ProcOrderFormListForExpressCompanyExBySendMailEx", "@ExpressCompanyID int, @Condition nvarchar(2000), @PageType int", call => OrderKit.Rows(8));
            Server.Procedure("ProcOrderFormListForZJS", ListFour, call => OrderKit.Rows(9));
            Server.Procedure("ProcOrderFormListByOutCode", ListFour, call => OrderKit.Rows(10));
            Server.Procedure("ProcOrderFormListByPrint", ListFour, call => OrderKit.Rows(11));
            Server.Procedure("ProcOrderFormUpdateStatusDistribute", "@FormCode bigint, @Oper nvarchar(50), @IP nvarchar(20), @Geter nvarchar(20), @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderFormUpdateStatusPack2", "@FormCode bigint, @Oper nvarchar(50), @IP nvarchar(20), @Geter nvarchar(20), @Weight decimal(18,2), @BoxNo nvarchar(20), @Result bit output", call => Data.Outputs("@Result", true));
            // Out-stock reports failure with a message, so UpdateStatusToOutStock returns false
            // and passes @Msg out.
            Server.Procedure("ProcOrderFormUpdateStatusOutStock3", "@FormCode bigint, @Oper nvarchar(50), @IP nvarchar(20), @BatchNo nvarchar(50), @BatchDetailStatus int, @Result bit output, @Msg nvarchar(200) output", call => Data.Outputs("@Result", false, "@Msg", "已出库"));
            Server.Procedure("StatDealOrderExAll5", "@Condition nvarchar(2000), @Sub nvarchar(200)", call => OrderKit.Rows(12));
            Server.Procedure("ProcOrderFormUpdateStatusForDeliveryEx", "@FormCode bigint, @Status int, @Oper nvarchar(50), @IP nvarchar(20), @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderFormUpdateForDeliveryEx", OrderKit.Sig("lisssssssB"), call => Data.Outputs("@p9", true));
            Server.Procedure("ProcOrderFormUpdateDeliverMan", "@FormCode bigint, @DeliverMan nvarchar(20), @Oper nvarchar(50), @IP nvarchar(20), @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderBarCodeViewByFormCode", "@FormCode bigint", call => Data.One("BarCode", "BC01"));
            Server.Procedure("ProcOrderFormListForMan", "@Condition nvarchar(2000), @Fields nvarchar(1000)", call => OrderKit.Rows(13));
            Server.Procedure("ProcOrderFormUndoStatusForDelivery", "@FormCode bigint, @Oper nvarchar(50), @IP nvarchar(20), @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderPaymentCheckCard", "@FormCode bigint, @CardID nvarchar(50) output, @NeedSum decimal(18,2) output, @PaymentTypeID nvarchar(10) output, @PaymentSum decimal(18,2) output", call => Data.Outputs("@CardID", "C01", "@NeedSum", 100m, "@PaymentTypeID", "05", "@PaymentSum", 60m));
            Server.Procedure("ProcOrderDetailCalculatePrice", "@FormCode bigint, @Price decimal(18,2) output", call => Data.Outputs("@Price", 199m));
            Server.Procedure("ProcOrderDetailCheck", "@FormCode bigint", call => Answer.Scalar(1));
            Server.Procedure("ProcOrderFormTransferCheck", "@FormCode bigint", call => Answer.Scalar(0));
            Server.Procedure("ProcOrderFormViewForCheck", "@FormCode bigint", call => OrderKit.Rows(14));

            OrderForm dal = new OrderForm();
            // One day serves as both start and end of every range.
            DateTime day = new DateTime(2026, 12, 1);
            int status;
            string name, msg, cardID, typeID;
            decimal need, paySum;
            Assert.True(dal.GetStatus(2012345, out status, out name));
            Assert.Equal(2, status);
            Assert.Equal("待打印", name);
            Assert.True(dal.AddBarCode("BC01", 2012345));
            dal.DelBarCode("BC01", 2012345);
            Assert.Equal(2012345L, dal.GetFormCode("BC01"));
            Assert.Equal(1L, dal.GetShipmentDelivery(" and 1=1", "1", day, day).First());
            Assert.Equal(2L, dal.GetShipmentDeliveryWuZhou(" and 1=1", "1", day, day).First());
            Assert.Equal(3L, dal.GetShipmentDeliveryDaily(" and 1=1", "1", day, day, 3).First());
            Assert.Equal(4L, dal.GetShipmentDeliveryDailyWuZhou(" and 1=1", "1", day, day, 3).First());
            Assert.Equal(5L, dal.ListForExpressCompany(" and 1=1", "库管", "10.0.0.1", "交接", 7, day, 1).First());
            Assert.Equal(6L, dal.ListForExpressCompanyByBatch("B01", " and 1=1", "库管", "10.0.0.1", "交接", day, 1).First());
            Assert.Equal(7L, dal.ListForExpressCompanyByBatchEx("B01", " and 1=1", 1).First());
            Assert.Equal(8L, dal.ListForExpressCompanyByBatchListEx(7, " and 1=1", 1).First());
            Assert.Equal(9L, dal.ListForZJS(" and 1=1", "库管", "10.0.0.1", "交接").First());
            Assert.Equal(10L, dal.ListByOutCode("O001", "库管", "10.0.0.1", "交接").First());
            Assert.Equal(11L, dal.ListByPrint(" and 1=1", "库管", "10.0.0.1", "打印").First());
            Assert.True(dal.UpdateStatusToDistribute(2012345, "库管", "10.0.0.1", "G01"));
            Assert.True(dal.UpdateStatusToPack(2012345, "库管", "10.0.0.1", "G01", 1.5m, "X1"));
            Assert.False(dal.UpdateStatusToOutStock(2012345, "库管", "10.0.0.1", "B01", 1, out msg));
            Assert.Equal("已出库", msg);
            Assert.Equal(12L, dal.StatDealOrder(" and 1=1", "sub").First());
            Assert.True(dal.UpdateDeliveryStatus(2012345, 24, "配送员", "10.0.0.1"));
            // The nine-argument overload of UpdateDeliveryStatus uses its own procedure, whose
            // result comes back in @p9.
            Assert.True(dal.UpdateDeliveryStatus(2012345, 25, "1", "0", "0", "", "", "配送员", "10.0.0.1"));
            Assert.True(dal.UpdateDeliverMan(2012345, "D01", "调度", "10.0.0.1"));
            Assert.Equal("BC01", dal.GetBarCode(2012345).First());
            Assert.Equal(13L, dal.ListForMan(" and 1=1", "FormCode").First());
            Assert.True(dal.UndoDeliverStatus(2012345, "调度", "10.0.0.1"));
            // All four outputs of the card check come back through out parameters.
            dal.CheckPaidCard(2012345, out cardID, out need, out typeID, out paySum);
            Assert.Equal(new object[] { "C01", 100m, "05", 60m }, new object[] { cardID, need, typeID, paySum });
            Assert.Equal(199m, dal.CalculatePrice(2012345));
            Assert.True(dal.CheckDetail(2012345));
            Assert.False(dal.CheckTransfer(2012345));
            // ViewForCheck returns an open reader, and the caller must dispose it.
            using (SqlDataReader reader = dal.ViewForCheck(2012345))
            {
                Assert.True(reader.Read());
            }

            IReadOnlyList<Request> r = Server.Requests;
            // The shipment procedures receive both dates as sortable "s" strings; the express list
            // at index 8 receives the DateTime itself.
            Assert.Equal(new object[] { " and 1=1", "1", day.ToString("s"), day.ToString("s") }, r[4].Values());
            // All four shipment reports are routed to the SelnotecQuery database.
            Assert.Equal(new[] { "SelnotecQuery", "SelnotecQuery", "SelnotecQuery", "SelnotecQuery" }, r.Skip(4).Take(4).Select(x => x.Database));
            // @Days carries the 3 passed to GetShipmentDeliveryDaily.
            Assert.Equal(3, r[6]["@Days"]);
            // Parameters follow the method's argument order, including company 7 and page type 1.
            Assert.Equal(new object[] { " and 1=1", "库管", "10.0.0.1", "交接", 7, day, 1 }, r[8].Values());
            Assert.Equal(new object[] { "B01", " and 1=1", "库管", "10.0.0.1", "交接", day, 1 }, r[9].Values());
            // Pack sends weight 1.5 and box X1 after the getter.
            Assert.Equal(new object[] { 2012345L, "库管", "10.0.0.1", "G01", 1.5m, "X1" }, r[16].Values().Take(6));
            Assert.Equal(new object[] { 2012345L, "库管", "10.0.0.1", "B01", 1 }, r[17].Values().Take(5));
            Assert.Equal(new object[] { 2012345L, 25, "1", "0", "0", "", "", "配送员", "10.0.0.1" }, r[20].Values().Take(9));
            Assert.Equal(new object[] { 2012345L, "D01", "调度", "10.0.0.1" }, r[21].Values().Take(4));
        }

        /// <summary>
        /// what values 1 to 4 pick the procedures in the order of procs; 5 matches none.
        /// </summary>
        [Fact]
        public void ChangingAManPicksTheProcedureByWhatAndAnUnknownWhatSendsNothing()
        {
            string[] procs = { "ProcOrderFormUpdateGeterMan", "ProcOrderFormUpdatePackMan", "ProcOrderFormChangeDeliverMan", "ProcOrderFormUpdateHandInMan" };
            foreach (string proc in procs)
            {
                // All four procedures share one signature and answer @Result 1 with previous man
                // M0.
                Server.Procedure(proc, "@FormCode bigint, @ManID nvarchar(20), @Oper nvarchar(50), @IP nvarchar(20), @Result int output, @BeforeMan nvarchar(20) output", call => Data.Outputs("@Result", 1, "@BeforeMan", "M0"));
            }

            string before;
            for (int what = 1; what <= 4; what++)
            {
                Assert.Equal(1, new OrderForm().UpdateMan(2012345, "M" + what, "调度", "10.0.0.1", what, out before));
                Assert.Equal("M0", before);
            }
            // An unknown what returns 0, sets before to an empty string and sends no request, so
            // exactly four requests are recorded.
            Assert.Equal(0, new OrderForm().UpdateMan(2012345, "M5", "调度", "10.0.0.1", 5, out before));
            Assert.Equal("", before);

            Assert.Equal(procs, Server.Requests.Select(x => x.Text));
            // The third call, with what 3, went to the deliverer-change procedure with M3.
            Assert.Equal(new object[] { 2012345L, "M3", "调度", "10.0.0.1" }, Server.Requests[2].Values().Take(4));
        }

        /// <summary>
        /// In the indexes below, each paging call sends two requests and every other call one. The
        /// exception is PagingOutStaion with status 21, which sends none.
        /// </summary>
        [Fact]
        public void TheTextQueriesAndPagedDeliveryListsUseTheirCriteria()
        {
            // Only BC01 is known; IsUsedBarCode turns the empty answer for any other code into
            // false.
            Server.Query("Select 1 from OrderBarCode Where BarCode=@BarCode", call => "BC01".Equals(call["@BarCode"]) ? Answer.Scalar(1) : Answer.Empty);
            Server.Query("Select 1 from OrderExpress Where ExpressCode=@ExpressCode", call => Answer.Empty);
            // GetBigestBarCode sends its argument "100" as @BarCode and returns the scalar.
            Server.Query("Select top 1 BarCode From OrderBarCode Where cast(BarCode as bigint)>=@BarCode", call => Answer.Scalar("BC09"));
            // The code string "'2012345', 2012346" has to come out as the bare list
            // 2012345,2012346 for this text to match.
            Server.Query("select * from View_OrderForm where FormCode in (2012345,2012346) and Status=2", call => OrderKit.Rows(2012345));
            Server.Query("Select 1 from OrderForm Where FormCode=2012345 and ExpressCompanyID=7", call => Answer.Scalar(1));
            // Both ListByDeliveryStatus calls match this; company 0 adds no filter, while 9 adds
            // that company or the ones whose ParentID is 9.
            Server.Query("CompanyName,HouseCode from View_OrderForm  where Status=", call => OrderKit.Rows(1));
            Server.Query("select count(*) from [View_SendFormForDistribute]", call => Answer.Scalar(2));
            Server.Query("select count(*) from [View_OrderFormDistribution]", call => Answer.Scalar(0));
            // The paged query returns two forms only when its text names SendForm, so
            // PagingAllocated gets two rows and the distribution page gets none.
            Server.Query("as PagedRows where RowNo between @FirstRow and @LastRow", call => Answer.Rows(call.Text.Contains("SendForm") ? OrderKit.Forms(1, 2) : OrderKit.Forms()));
            Server.Query("select FormCode,OutStationTime,Status,StatusName", call => OrderKit.Rows(3));
            Server.Query("Update OrderForm Set DeliverComment=@DeliverComment  where FormCode=@FormCode", call => Answer.Affected(1));
            // Only form 2012345 has a Zhiban/Cixiu row; any other code gets an empty table.
            Server.Query("select Zhiban,Cixiu from GroupPurchase where FormCode=", call => call.Text.EndsWith("2012345") ? Answer.Rows(Data.Table("Zhiban,Cixiu", Data.Row(30m, 20m))) : Answer.Rows(Data.Table("Zhiban,Cixiu")));
            Server.Query("update OrderForm set totalPrice=", call => Answer.Affected(4));
            Server.Query("update GroupPurchase set state=1,AuditTime=getdate() where FormCode=2012345 and State=0", call => Answer.Affected(1));
            Server.Query("Update SendForm set AccountTime=", call => Answer.Affected(6));

            OrderForm dal = new OrderForm();
            DateTime day = new DateTime(2026, 12, 1);
            PagingInfo page = new PagingInfo { PageNo = 1, PageSize = 20 };
            Assert.True(dal.IsUsedBarCode("BC01"));
            Assert.False(dal.IsUsedBarCode("BC02"));
            Assert.False(dal.IsUsedzjsCode("Z01"));
            Assert.Equal("BC09", dal.GetBigestBarCode("100"));
            Assert.Equal(2012345L, dal.GetOrdersByCodeStringAndStatus("'2012345', 2012346", 2).First());
            Assert.True(dal.IsRightExpress(2012345, 7));
            Assert.Equal(1L, dal.ListByDeliveryStatus(23, 0).First());
            dal.ListByDeliveryStatus(23, 9);
            Assert.Equal(2, dal.PagingAllocated(day, day, 0, null, page).Rows.Count);
            // Company 7 is added as a filter, and a deliverer name with an apostrophe is inlined
            // with the quote doubled.
            dal.PagingAllocated(day, day, 7, "O'Neil", page);
            // With the count at 0 and an empty page, PagingOutStaion returns null.
            Assert.Null(dal.PagingOutStaion(23, false, day, day, 0, "", page));
            dal.PagingOutStaion(24, true, day, day, 7, "D01", page);
            // Status 21 throws before any request is sent.
            Assert.Throws<Exception>(() => dal.PagingOutStaion(21, false, day, day, 0, "", page));
            // Company 0 adds no ExpressCompanyID filter; 9 adds one after the status list.
            Assert.Equal(3L, dal.GetDeliverReport(day, day, 0).First());
            dal.GetDeliverReport(day, day, 9);
            dal.UpdateDeliverComment(2012345, "已签收");
            DataTable comments = Data.Table("FormCode,DeliverComment", Data.Row(2012345L, "旧"), Data.Row(2012346L, "旧"));
            // AcceptChanges marks both rows unchanged, so only the row edited next is written,
            // giving one update for 2012346.
            comments.AcceptChanges();
            comments.Rows[1]["DeliverComment"] = "改过";
            dal.UpdateDataTableDeliverComment(comments);
            decimal zhiban, cixiu;
            dal.GetZhibanAndCixiu(2012345, out zhiban, out cixiu);
            Assert.Equal(new[] { 30m, 20m }, new[] { zhiban, cixiu });
            dal.GetZhibanAndCixiu(2012346, out zhiban, out cixiu);
            // A form with no row yields 0 for both outputs.
            Assert.Equal(new[] { 0m, 0m }, new[] { zhiban, cixiu });
            List<OrderDetailInfo> details = Lines();
            // The suit code's apostrophe and the CiXiu of 3 show up escaped and inlined in the
            // detail update.
            details[0].SuitCode = "S'1";
            details[0].CiXiu = 3m;
            dal.UpdateGroupPurchase(2012345, "0101", "广东", "深圳市", "南山区", "440305", "O'Neil路", 199m, 20m, 30m, 20m, details);
            dal.AuditGroupPurchase(2012345, 1);
            Assert.Equal(6, dal.UpdateAccountTime(day, " where SendCode='S001'"));

            IReadOnlyList<Request> r = Server.Requests;
            Assert.Equal("BC01", r[0]["@BarCode"]);
            Assert.Equal("100", r[3]["@BarCode"]);
            Assert.EndsWith("where Status=23", r[6].Text);
            Assert.EndsWith("where Status=23 and ( ExpressCompanyID=9 or ExpressCompanyID in (select ExpressCompanyID from ExpressCompany where ParentID=9))", r[7].Text);
            Assert.EndsWith("DistributeStatus=1  ", r[8].Text);
            Assert.EndsWith("DistributeStatus=1    and ExpressCompanyID=7 and DeliverMan='O''Neil'", r[10].Text);
            Assert.EndsWith("from [View_OrderFormDistribution]  where status= 23", r[12].Text);
            // Start and end are inlined as "s" strings into two datediff checks that bound
            // DeliverTime on both sides, followed by the deliverer filter.
            Assert.EndsWith(string.Format(" where status= 24 and ExpressCompanyID=7 and datediff(d,DeliverTime,'{0:s}')<=0 and datediff(d,DeliverTime,'{0:s}')>=0 and DeliverMan='D01'", day), r[14].Text);
            Assert.DoesNotContain("ExpressCompanyID=", r[16].Text);
            Assert.Contains("or Status=23) and ExpressCompanyID=9 order by", r[17].Text);
            Assert.Equal(new object[] { "已签收", 2012345L }, r[18].Values());
            Assert.Equal(new object[] { 2012346L, "改过" }, new[] { r[19]["@FormCode"], r[19]["@DeliverComment"] });
            Assert.StartsWith("select Zhiban,Cixiu", r[20].Text);
            // One request carries the order update, the group purchase update and the detail
            // update together, all with inlined values and doubled quotes.
            Request gp = r[22];
            Assert.Contains("status=0,Price=199,AdditionalPrice=PackageSum+50,HouseCode='0101',PremiumPartPrice=20,Province='广东',City='深圳市',Area='南山区',AreaID='440305',Address='O''Neil路' where FormCode=2012345", gp.Text);
            Assert.Contains("update GroupPurchase set zhiban=30,cixiu=20,State=0 where Formcode=2012345", gp.Text);
            Assert.Contains("update OrderDetail set discount=0.9,CiXiu=3,ZhiBan=0 where Formcode=2012345 and ProductCode='P01' and SuitCode='S''1' and SuitRowNO=0", gp.Text);
            // UpdateAccountTime inlines the date as an "s" string ahead of the caller's where
            // clause and returns the affected count 6.
            Assert.Equal("Update SendForm set AccountTime='" + day.ToString("s") + "'  where SendCode='S001'", r[24].Text);
        }
    }
}
