/*
 * Calls the SendForm data class in three tests: one calls each procedure-backed method once, one
 * the methods that build their own SQL text, and one the paged lists that run a count query and
 * then a page query. Answers are registered before any call, and Server.Requests is read by
 * position, so the call order in each test fixes the indices checked at its end. Several methods
 * put criteria into the text rather than parameters, and the assertions check that text, including
 * quotes doubled inside values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class SendFormTests : StandInTest
    {
        public SendFormTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// ChangeOut holds the thirteen positional parameters shared by
        /// ProcSendFormInsertChangeOutEx and ProcSendFormEditEx; each procedure appends its own
        /// last two.
        /// </summary>
        private const string ChangeOut = "@p0 nvarchar(50), @p1 decimal(18,2), @p2 decimal(18,2), @p3 decimal(18,2), @p4 nvarchar(10), @p5 nvarchar(10), @p6 nvarchar(30), @p7 nvarchar(30), @p8 nvarchar(50), @p9 bit, @p10 nvarchar(200), @p11 nvarchar(50), @p12 nvarchar(200)";

        [Fact]
        public void SendFormsAreCreatedChangedPaidAndLookedUpThroughTheirProcedures()
        {
            Server.Procedure("ProcSendFormInsert", "@FormCode bigint, @OutStockCode nvarchar(50), @SendCode nvarchar(50) output", call => Data.Outputs("@SendCode", "S001"));
            Server.Procedure("ProcSendFormInsertByUnitwork", "@FormCode bigint, @OutstockCode varchar(50), @SendCode nvarchar(50) output, @Rs int output", call => Data.Outputs("@SendCode", "S002", "@Rs", 1));
            Server.Procedure("ProcSendFormInsertForBatchPickByUnitwork", "@FormCode bigint, @OutstockCode nvarchar(50), @batchPickCode nvarchar(50), @batchPickPosition nvarchar(20), @SendCode nvarchar(50) output", call => Data.Outputs("@SendCode", "S003"));
            Server.Procedure("ProcSendFormInsertChangeOutEx", ChangeOut + ", @p13 decimal(18,2), @p14 nvarchar(50) output", call => Data.Outputs("@p14", "S004"));
            // OrderKit.Sig("lmssssbssssS") expands to twelve parameters, @p0 bigint through @p11
            // nvarchar(200) output, so the new send code S005 comes back in @p11.
            Server.Procedure("ProcSendFormInsertAddition", OrderKit.Sig("lmssssbssssS"), call => Data.Outputs("@p11", "S005"));
            Server.Procedure("ProcSendFormEditEx", ChangeOut + ", @p13 nvarchar(10), @p14 decimal(18,2)", call => Answer.Affected(1));
            Server.Procedure("ProcSendFormUpdateOutStockByFormCode", "@FormCode nvarchar(20), @OutStockCode nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcSendFormUpdateStatus", "@SendCode nvarchar(50), @Status int", call => Answer.Affected(1));
            Server.Procedure("ProcSendFormUpdateDeliverStatus", "@SendCode nvarchar(50), @Status int, @Remark nvarchar(200), @Oper nvarchar(50), @IP nvarchar(20), @Log nvarchar(200), @Result int output", call => Data.Outputs("@Result", 1));
            Server.Procedure("procSendFormSendChange", "@SendCode nvarchar(50), @OutStockCode nvarchar(50), @Result int output", call => Data.Outputs("@Result", 2));
            Server.Procedure("procSendFormSendAppend", "@SendCode nvarchar(50), @OutCode nvarchar(50), @Result int output", call => Data.Outputs("@Result", 3));
            Server.Procedure("ProcSendFormGetSendCode", "@OutCode nvarchar(50), @FormCode bigint, @SendCode nvarchar(50) output", call => Data.Outputs("@SendCode", "S006"));
            Server.Procedure("ProcSendFormCanPrint", "@SendCode nvarchar(50), @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcSendChangeCancel", "@SendCode nvarchar(50), @Remark nvarchar(200)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderPaymentInsertForChange", "@SendCode nvarchar(50), @PaymentTypeID nvarchar(10), @Bank nvarchar(50), @Sum decimal(18,2), @CardNo nvarchar(50), @InputMan nvarchar(50), @IP nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderPaymentInsertForChangeBack", "@SendCode nvarchar(50), @Sum decimal(18,2), @Remark nvarchar(200), @InputMan nvarchar(50), @IP nvarchar(20), @Result bit output", call => Data.Outputs("@Result", true));
            // ProcSendFormSearchEx answers both outputs and a one-row FormCode table, so
            // SearchByPage yields a row and fills records and pages.
            Server.Procedure("ProcSendFormSearchEx", "@Condition nvarchar(1000), @PageSize int, @PageNo int, @Records int output, @Pages int output", call => Data.Outputs("@Records", 45, "@Pages", 3, OrderKit.Forms(7)));
            Server.Procedure("ProcSendFormCountByFormCode", "@Condition nvarchar(1000), @Count int output", call => Data.Outputs("@Count", 4));
            Server.Procedure("ProcSendFormSearch", "@Condition nvarchar(1000)", call => OrderKit.Rows(8));
            Server.Procedure("ProcSendFormSearchChangeOutToSend", "@Condition nvarchar(1000)", call => OrderKit.Rows(9));
            Server.Procedure("ProcSendFormSelectByOutStockCode", "@OutStockCode nvarchar(50)", call => OrderKit.Rows(10));
            Server.Procedure("ProcSendFormView", "@SendCode nvarchar(50)", call => OrderKit.Rows(11));
            foreach (string proc in new[] { "ProcSendFormSelectChangeUnpay", "ProcSendFormGetChangeOutByOrder", "ProcSendFormByOrder", "ProcSendFormGetCodeByFormCode" })
            {
                string name = proc;
                // Each by-order procedure answers a row naming itself, so each Get method's first
                // value proves which procedure it called.
                Server.Procedure(name, "@FormCode bigint", call => Data.One("Proc", name));
            }

            SendForm dal = new SendForm();
            string sendCode;
            int records, pages;
            Assert.Equal("S001", dal.Add(2012345, "O001"));
            // AddByUnitwork returns @Rs and hands back @SendCode through the out parameter.
            Assert.Equal(1, dal.AddByUnitwork(2012345, "O001", out sendCode));
            Assert.Equal("S002", sendCode);
            // The four-argument Add goes to the batch-pick procedure, with "3" as
            // @batchPickPosition.
            Assert.Equal("S003", dal.Add(2012345, "O001", "BP01", "3"));
            Assert.Equal("S004", dal.AddChangeOut("N001", 100m, 50m, 10m, "01", "05", "010-1", "138", "周末", true, "备注", "张三", "北京", 5m));
            Assert.Equal("S005", dal.AddAdditionOut(2012345, 10m, "01", "010-1", "138", "周末", false, "补件", "张三", "北京", "100000"));
            // Edit takes the send code first and, compared with AddChangeOut, an extra string
            // before the final amount, which matches @p13 nvarchar(10) and @p14 decimal.
            dal.Edit("S004", 100m, 50m, 10m, "01", "05", "010-1", "138", "周末", true, "备注", "张三", "北京", "100000", 5m);
            dal.SetOutStockByOrderForm("2012345", "O001");
            dal.UpdateStatus("S001", 2);
            Assert.Equal(1, dal.UpdateDistributeStatus("S001", 3, "妥投", "配送员", "10.0.0.1", "日志"));
            Assert.Equal(2, dal.ChangeOutSend("S004", "O002"));
            Assert.Equal(3, dal.SendAppend("S001", "O003"));
            Assert.Equal("S006", dal.GetSendCode("O001", 2012345));
            Assert.True(dal.CanCostForOrder("S001"));
            dal.CancelOut("S004", "取消");
            dal.PayForChange("S004", "05", "工行", 60m, "C01", "财务", "10.0.0.1");
            Assert.True(dal.GetBackForChange("S004", 20m, "退回", "财务", "10.0.0.1"));
            Assert.Equal(7L, dal.SearchByPage(" where 1=1", 20, 2, out records, out pages).First());
            Assert.Equal(new[] { 45, 3 }, new[] { records, pages });
            Assert.Equal(4, dal.GetCountByFormCode(" FormCode=2012345"));
            Assert.Equal(8L, dal.Search(" where 1=1").First());
            Assert.Equal(9L, dal.SearchChangeToSend(" where 1=1").First());
            Assert.Equal(10L, dal.ListByOutstockCode("O001").First());
            using (SqlDataReader reader = dal.View("S001"))
            {
                Assert.True(reader.Read());
                Assert.Equal(11L, reader[0]);
            }
            Assert.Equal("ProcSendFormSelectChangeUnpay", dal.GetChangeUnpay(2012345).First());
            Assert.Equal("ProcSendFormGetChangeOutByOrder", dal.GetChangeOut(2012345).First());
            Assert.Equal("ProcSendFormByOrder", dal.GetAllSend(2012345).First());
            Assert.Equal("ProcSendFormGetCodeByFormCode", dal.GetCodeByFormCode(2012345).First());

            IReadOnlyList<Request> r = Server.Requests;
            // The output @SendCode is sent as DBNull.Value.
            Assert.Equal(new object[] { 2012345L, "O001", DBNull.Value }, r[0].Values());
            // Only the two inputs are checked by name, since two outputs follow them.
            Assert.Equal(new object[] { 2012345L, "O001" }, new[] { r[1]["@FormCode"], r[1]["@OutstockCode"] });
            // Take(4), Take(14) and the later Takes cut off the trailing output parameters of each
            // procedure.
            Assert.Equal(new object[] { 2012345L, "O001", "BP01", "3" }, r[2].Values().Take(4));
            Assert.Equal(new object[] { "N001", 100m, 50m, 10m, "01", "05", "010-1", "138", "周末", true, "备注", "张三", "北京", 5m }, r[3].Values().Take(14));
            Assert.Equal(new object[] { 2012345L, 10m, "01", "010-1", "138", "周末", false, "补件", "张三", "北京", "100000" }, r[4].Values().Take(11));
            // A procedure request's text is its name in brackets.
            Assert.Equal("[ProcSendFormInsertAddition]", r[4].Text);
            Assert.Equal(new object[] { "S004", 100m, 50m, 10m, "01", "05", "010-1", "138", "周末", true, "备注", "张三", "北京", "100000", 5m }, r[5].Values());
            // r[8] is UpdateDistributeStatus. The ten calls before it, from Add to UpdateStatus,
            // take indices 0 to 7.
            Assert.Equal(new object[] { "S001", 3, "妥投", "配送员", "10.0.0.1", "日志" }, r[8].Values().Take(6));
            Assert.Equal(new object[] { "S004", "05", "工行", 60m, "C01", "财务", "10.0.0.1" }, r[14].Values());
            Assert.Equal(new object[] { "S004", 20m, "退回", "财务", "10.0.0.1" }, r[15].Values().Take(5));
            Assert.Equal(new object[] { " where 1=1", 20, 2 }, r[16].Values().Take(3));
            // r[18] is Search, which runs on the SelnotecQuery database.
            Assert.Equal("SelnotecQuery", r[18].Database);
        }

        [Fact]
        public void TheQueriesTakeTheirValuesAsParametersOrFormattedCriteria()
        {
            Server.Query("select SendForm.*,Users.UserID as UserID from SendForm,Users", call => OrderKit.Rows(1));
            // GetAllSendForReturn reads two tables from one batch; the second holds product codes.
            Server.Query("select sendcode,SendTime,formtype,HouseCode from  SendForm (nolock) where formCode=@formcode", call => Answer.Rows(Data.Table("sendcode", Data.Row("S001")), Data.Table("productcode", Data.Row("P01"))));
            Server.Query("update Sendform set DeliverMan=@DeliverMan", call => Answer.Affected(1));
            Server.Query("update Sendform set DistributeStatus=0", call => Answer.Affected(1));
            // Only S001 has a status. Any other send code gets no result, which GetStatus turns
            // into -1.
            Server.Query("select Status from SendForm where SendCode=@SendCode", call => "S001".Equals(call["@SendCode"]) ? Answer.Scalar(2) : Answer.Empty);
            Server.Query("select  FormCode,SendCode,UpdateTime,DistributeStatus", call => OrderKit.Rows(2));
            Server.Query("where  DistributeStatus=", call => OrderKit.Rows(3));
            Server.Query("select FormCode,DeliverManName,Mobile,CompanyName from View_SendFormForDistribute where FormCode in (@FormCode0,@FormCode1)", call => OrderKit.Rows(4));
            // The ids are written into the text as quoted literals, with a single quote doubled,
            // so "S'2" becomes 'S''2'. The fragment only matches that exact escaped text.
            Server.Query("Update SendForm set ExpressCompanyID=7,UpdateTime=getdate() where SendCode in ('S001','S''2')", call => Answer.Affected(2));
            Server.Query("select FormCode,f.Address,Price,PayedPrice", call => OrderKit.Rows(5));

            SendForm dal = new SendForm();
            DateTime day = new DateTime(2026, 12, 1);
            // ViewByOrderNo writes the form code and form type into the text, as the check on r[0]
            // shows.
            using (SqlDataReader reader = dal.ViewByOrderNo(2012345, 1))
            {
                Assert.True(reader.Read());
            }
            DataSet all = dal.GetAllSendForReturn(2012345);
            Assert.Equal("P01", all.Tables[1].First());
            dal.UpdateDeliverMan("S001", "D01");
            dal.CancelDeliverMan("S001");
            Assert.Equal(2, dal.GetStatus("S001"));
            Assert.Equal(-1, dal.GetStatus("S404"));
            Assert.Equal(2L, dal.GetDeliverReport(day, day.AddDays(1), 0, 1).First());
            // A company id of 0 leaves out the company filter, and any other id adds "and
            // ExpressCompanyID=<id>". The last argument becomes FormType=2 in r[7].
            dal.GetDeliverReport(day, day.AddDays(1), 9, 2);
            // GetForFinancy takes its last argument as the DistributeStatus value (2 in r[8]), and
            // with company 9 it adds the PaidPrice condition seen in r[9].
            Assert.Equal(3L, dal.GetForFinancy(day, day, 0, 2).First());
            dal.GetForFinancy(day, day, 9, 3);
            dal.GetGathered(day, day, 0);
            dal.GetGathered(day, day, 9);
            // The quoted, comma-separated codes become numeric parameters here (2012345L,
            // 2012346L), unlike OrderPayment's string values.
            Assert.Equal(4L, dal.GetDeliverManInfo("'2012345', 2012346").First());
            dal.UpdateExpressCompany(new ArrayList { "S001", "S'2" }, 7);
            Assert.Equal(5L, dal.GetOrdersInfoBySendCodeArray(new ArrayList { "S001" }).First());

            IReadOnlyList<Request> r = Server.Requests;
            Assert.EndsWith("FormCode=2012345 and FormType=1", r[0].Text);
            Assert.Equal(2012345L, r[1]["@formcode"]);
            Assert.Equal(new object[] { "D01", "S001" }, r[2].Values());
            Assert.DoesNotContain("ExpressCompanyID", r[6].Text);
            Assert.Contains("and FormType=2 and ExpressCompanyID=9", r[7].Text);
            Assert.Contains("DistributeStatus=2 and", r[8].Text);
            Assert.DoesNotContain("ExpressCompanyID=", r[8].Text);
            Assert.Contains("and ExpressCompanyID=9 and PaidPrice<OrderPrice+TransferPrice+AdditionalPrice", r[9].Text);
            Assert.DoesNotContain("ExpressCompanyID=", r[10].Text);
            Assert.Contains("and ExpressCompanyID=9", r[11].Text);
            Assert.Equal(new object[] { 2012345L, 2012346L }, r[12].Values());
            // r[14] is GetOrdersInfoBySendCodeArray, whose single code goes into the text as a
            // quoted literal.
            Assert.Contains("SendCode in ('S001')", r[14].Text);

            dal.UpdateExpressCompany(new ArrayList(), 7);
            // An empty list gives null from GetOrdersInfoBySendCodeArray.
            Assert.Null(dal.GetOrdersInfoBySendCodeArray(new ArrayList()));
            Assert.Equal(r.Count, Server.Requests.Count);
        }

        [Fact]
        public void ThePagedListsCountAndPageWithTheirOptionalCriteria()
        {
            // The two count fragments differ only in the brackets around the view name: a count on
            // the bracketed view answers 30, and any other count answers 0.
            Server.Query("select count(*) from [View_SendFormForDistribute]", call => Answer.Scalar(30));
            Server.Query("select count(*) from View_SendFormForDistribute", call => Answer.Scalar(0));
            // Page queries on the bracketed view answer two rows, and all others answer none.
            Server.Query("as PagedRows where RowNo between @FirstRow and @LastRow", call => call.Text.Contains("[View_SendFormForDistribute]") ? OrderKit.Rows(1, 2) : OrderKit.Rows());

            SendForm dal = new SendForm();
            DateTime day = new DateTime(2026, 12, 1);
            PagingInfo page = new PagingInfo { PageNo = 2, PageSize = 20 };
            Assert.Equal(2, dal.PagingForAllocate(day, day, 0, page).Rows.Count);
            // 30 records at 20 per page give 2 pages.
            Assert.Equal(new[] { 30, 2 }, new[] { page.Records, page.Pages });
            dal.PagingForAllocate(day, day, 9, page);
            // A null deliver man leaves the DeliverMan filter out, as counts[2] shows.
            dal.PagingAllocated(day, day, 0, null, page);
            // The name goes into the text with its quote doubled: 'O''Neil' in counts[3].
            dal.PagingAllocated(day, day, 9, "O'Neil", page);
            // The status 3 becomes "DistributeStatus=3 and", and an empty deliver man is left out
            // like null.
            dal.PagingForGathering(day, day, 0, 3, "", page);
            dal.PagingForGathering(day, day, 9, 3, "D01", page);
            // With the answers above, PagingExpireOrders gives null rather than a table.
            Assert.Null(dal.PagingExpireOrders(day, day, 0, page));
            // A non-zero id makes PagingExpireOrders filter on companies whose ParentID is that
            // id, as counts[7] shows.
            dal.PagingExpireOrders(day, day, 9, page);

            // The count statements are picked out by their prefix; four methods called twice give
            // eight.
            string[] counts = Server.Requests.Where(x => x.Text.StartsWith("select count(*)")).Select(x => x.Text).ToArray();
            Assert.Equal(8, counts.Length);
            Assert.DoesNotContain("ExpressCompanyID", counts[0]);
            Assert.EndsWith("and ExpressCompanyID=9", counts[1]);
            Assert.DoesNotContain("DeliverMan", counts[2]);
            Assert.EndsWith("and ExpressCompanyID=9 and DeliverMan='O''Neil'", counts[3]);
            Assert.Contains("DistributeStatus=3 and", counts[4]);
            Assert.DoesNotContain("DeliverMan", counts[4]);
            Assert.EndsWith("and ExpressCompanyID=9 and DeliverMan='D01'", counts[5]);
            Assert.DoesNotContain("ParentID", counts[6]);
            Assert.Contains("ExpressCompanyID in (select ExpressCompanyID from ExpressCompany where ParentID=9 )", counts[7]);
            Request firstPage = Server.Requests[1];
            // Requests[1] is the page query following the first count. Page 2 of size 20 sends
            // first row (2 − 1) × 20 + 1 = 21 and last row 2 × 20 = 40.
            Assert.Equal(new object[] { 21, 40 }, firstPage.Values());
        }
    }
}
