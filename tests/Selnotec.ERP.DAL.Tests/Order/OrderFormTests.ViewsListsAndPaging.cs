/*
 * Runs the OrderForm data-access calls against the scripted `Server` and checks both the returned
 * values and the SQL each call sent. Each test first registers canned answers, either by procedure
 * name or by a fragment of query text. It then drives the `OrderForm` methods in a fixed order and
 * reads `Server.Requests` back by index, so the order of calls fixes which request each assertion
 * inspects. The first test covers single-order views, updates and list filters. The second covers
 * the paging procedures with their record, page and sum outputs. The third checks how the finance
 * and warehouse list methods turn each criterion into WHERE-clause text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public partial class OrderFormTests
    {
        [Fact]
        public void AnOrderIsViewedChangedAdvancedAndListed()
        {
            // The stub echoes the incoming `@FormCode` back as the first column, so the
            // `reader[0]` check below proves the long form code reached the procedure unchanged.
            Server.Procedure("ProcOrderFormView", "@FormCode bigint", call => OrderKit.Rows((long)call["@FormCode"]));
            Server.Procedure("ProcOrderFormViewByBarCode", "@BarCode nvarchar(50)", call => OrderKit.Rows(2));
            // `ViewForZJS` sends inline SQL rather than a procedure, so it is matched by the start
            // of its column list; r[2] later checks that the form code was appended as a literal.
            Server.Query("select formcode,address,addressee,province,city,area", call => OrderKit.Rows(3));
            Server.Procedure("ProcOrderExpressInsertZJS", "@FormCode bigint, @Code nvarchar(50), @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderFormUpdateAddress", OrderKit.Sig("lsssssssssss"), call => Answer.Affected(1));
            Server.Procedure("ProcOrderFormUpdatePay", OrderKit.Sig("lssss"), call => Answer.Affected(1));
            Server.Procedure("ProcOrderFormUpdateStatusEx", "@FormCode bigint, @Status int, @CSNo nvarchar(20), @CSName nvarchar(50), @Result int output", call => Data.Outputs("@Result", 1));
            Server.Procedure("ProcOrderFormPayOrderFormPoints", "@formCode bigint, @points int, @rs bigint output", call => Data.Outputs("@rs", 1L));
            Server.Procedure("ProcOrderFormUpdateStatusPrint", "@FormCode bigint, @Oper nvarchar(50), @IP nvarchar(20), @Result bit output", call => Data.Outputs("@Result", true));
            // This answer has `@Result` false plus a message, so `UpdateStatusToSent` must return
            // false and hand "未打包" back through its out parameter.
            Server.Procedure("ProcOrderFormUpdateStatusSent2", "@FormCode bigint, @Oper nvarchar(50), @IP nvarchar(20), @Result bit output, @Msg nvarchar(200) output", call => Data.Outputs("@Result", false, "@Msg", "未打包"));
            Server.Procedure("ProcOrderFormListByCondition", "@Condition nvarchar(2000)", call => OrderKit.Rows(4));
            // `ListByOrderIDStatus` and `ListByStatus` both build their text on this prefix, so
            // this one stub answers all four of those calls.
            Server.Query("select * from View_OrderForm where Status=", call => OrderKit.Rows(5));
            Server.Query("*,(TransferPrice+AdditionalPrice+Price) as TotalPrice FROM View_OrderForm", call => OrderKit.Rows(6));
            Server.Query("count(*) as orderCount FROM dbo.View_OrderForm vo", call => Data.One("orderCount", 8));
            Server.Query("SUM(ISNULL(cixiu,0)+ISNULL(zhiban,0)) as sum FROM dbo.View_OrderForm vo", call => Data.One("sum", call.Text.Contains("status=1") ? (object)36.5m : null));
            Server.Query("SUM(c.OrderAmount) AS 数量", call => OrderKit.Rows(9));
            Server.Query("SELECT count(*) as count FROM OrderSuit WHERE FormCode=@formCode", call => Data.One("count", 2));
            Server.Query("from View_OrderForm_ForExport as vo(nolock)", call => OrderKit.Rows(10));

            OrderForm dal = new OrderForm();
            // `View` hands back an open `SqlDataReader`; each `using` block disposes it before the
            // next call runs.
            using (SqlDataReader reader = dal.View(2012345L))
            {
                Assert.True(reader.Read());
                Assert.Equal(2012345L, reader[0]);
            }
            using (SqlDataReader reader = dal.View("BC01"))
            {
                Assert.True(reader.Read());
            }
            using (SqlDataReader reader = dal.ViewForZJS(2012345))
            {
                Assert.True(reader.Read());
            }
            Assert.True(dal.SaveZJSCode(2012345, "ZJS01"));
            dal.Modify(2012345, "张三", "广东", "深圳市", "科技园1号", "518000", "0755-1", "138", "快递", "周末", "备注", "a@b.c");
            dal.Modify(2012345, "公司", "服装", "05", "网银");
            Assert.Equal(1, dal.ChangeStatus(2012345, 2, "E01", "客服A"));
            Assert.Equal(1, dal.PayOrderFormPoints(2012345, 300));
            Assert.True(dal.UpdateStatusToPrint(2012345, "库管", "10.0.0.1"));
            string msg;
            Assert.False(dal.UpdateStatusToSent(2012345, "库管", "10.0.0.1", out msg));
            Assert.Equal("未打包", msg);
            // The number given to `OrderKit.Rows` in each stub comes back as the first value,
            // which shows which stub answered a call.
            Assert.Equal(4L, dal.ListByCondition(" where 1=1").First());
            Assert.Equal(5L, dal.ListByOrderIDStatus(2012345, 2, "0101").First());
            // A null house code drops the `HouseCode=@houseCode` filter altogether, as r[12]
            // checks.
            dal.ListByOrderIDStatus(2012345, 2, null);
            dal.ListByStatus(2, "0101");
            // An empty house code likewise gives an unfiltered status query (r[14]).
            dal.ListByStatus(2, "");
            Assert.Equal(6L, dal.ListByCondition2(" where 1=1", 50).First());
            // A top count of 0 removes the `top n` clause, so the query starts with "SELECT  *"
            // (r[16]).
            dal.ListByCondition2(" where 1=1", 0);
            Assert.Equal(8, dal.GetEmbroideryValidOrderCount(" where status=1"));
            // With an empty condition the method builds its own WHERE from the two excluded
            // statuses (r[18]).
            dal.GetEmbroideryValidOrderCount("");
            Assert.Equal(36.5m, dal.GetEmbroideryZhiBanSum(" where status=1"));
            Assert.Equal(0m, dal.GetEmbroideryZhiBanSum(""));
            Assert.Equal(9L, dal.EmbroideryExportByCondition(" where 1=1").First());
            Assert.Equal(2, dal.GetOrderSuitCount("2012345"));
            Assert.Equal(10L, dal.ExportByCondition(" where 1=1").First());

            // Each `dal` call above sends exactly one request, so r[n] belongs to the (n+1)th
            // call; for example, r[22] is `GetOrderSuitCount`.
            IReadOnlyList<Request> r = Server.Requests;
            Assert.EndsWith("where formcode=2012345", r[2].Text);
            Assert.Equal(new object[] { 2012345L, "ZJS01" }, r[3].Values().Take(2));
            Assert.Equal(new object[] { 2012345L, "张三", "广东", "深圳市", "科技园1号", "518000", "0755-1", "138", "快递", "周末", "备注", "a@b.c" }, r[4].Values());
            Assert.Equal(new object[] { 2012345L, "公司", "服装", "05", "网银" }, r[5].Values());
            Assert.Equal(new object[] { 2012345L, 2, "E01", "客服A" }, r[6].Values().Take(4));
            Assert.Equal(new object[] { 2012345L, 300 }, r[7].Values().Take(2));
            // The procedure name is sent wrapped in square brackets.
            Assert.Equal("[ProcOrderFormUpdateStatusSent2]", r[9].Text);
            // Status and form code are inlined as literals, while the house code stays a bound
            // parameter.
            Assert.Equal("select * from View_OrderForm where Status=2 and FormCode=2012345 and HouseCode=@houseCode", r[11].Text);
            Assert.Equal("0101", r[11]["@houseCode"]);
            Assert.DoesNotContain("HouseCode=@houseCode", r[12].Text);
            Assert.Equal("select * from View_OrderForm where Status=2 and HouseCode=@houseCode order by UpdateTime", r[13].Text);
            Assert.Equal("select * from View_OrderForm where Status=2 order by UpdateTime", r[14].Text);
            Assert.StartsWith("SELECT  top 50 *", r[15].Text);
            Assert.StartsWith("SELECT  *", r[16].Text);
            // Here the caller's condition " where status=1" gains " and status<>-1 and status<>-5
            // " at the end, trailing space included.
            Assert.EndsWith(" where status=1 and status<>-1 and status<>-5 ", r[17].Text);
            Assert.All(new[] { r[18], r[20] }, q => Assert.EndsWith(" where status<>-1 and status<>-5", q.Text));
            // The form code is bound as a string, and this count runs against the SelnotecQuery
            // database.
            Assert.Equal("2012345", r[22]["@formCode"]);
            Assert.Equal("SelnotecQuery", r[22].Database);
        }

        [Fact]
        public void ThePagingProceduresGiveRowsCountsAndSums()
        {
            // This procedure returns only `@Records`, with no `@Pages` output, so
            // `PagingForHouse1` must work out the page count itself.
            Server.Procedure("ProcOrderFormSendHousedPagingByCondition", "@Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output", call => Data.Outputs("@Records", 41, OrderKit.Forms(1)));
            foreach (string proc in new[] { "ProcOrderFormPagingByConditionEx", "ProcCampaignOrderFormPagingByCondition" })
            {
                Server.Procedure(proc, "@Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output, @Pages int output", call => Data.Outputs("@Records", 41, "@Pages", 3, OrderKit.Forms(2)));
            }
            Server.Procedure("ProcOrderFormPagingFieldsByCondition", "@Condition nvarchar(2000), @Fields nvarchar(1000), @PageSize int, @PageNo int, @Records int output, @Pages int output", call => Data.Outputs("@Records", 41, "@Pages", 3, OrderKit.Forms(3)));
            const string Sums = "@Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output, @Pages int output, @AllPrice decimal(18,2) output, @GoodsPrice decimal(18,2) output";
            Server.Procedure("ProcOrderFormPagingByConditionSumPrice2", Sums, call => Data.Outputs("@Records", 41, "@Pages", 3, "@AllPrice", 999.5m, "@GoodsPrice", 900m, OrderKit.Forms(4)));
            Server.Procedure("ProcOrderFormPagingByConditionSumPrice4", Sums, call => Data.Outputs("@Records", DBNull.Value, "@Pages", DBNull.Value, "@AllPrice", DBNull.Value, "@GoodsPrice", DBNull.Value, OrderKit.Forms()));

            OrderForm dal = new OrderForm();
            int records, pages;
            decimal all, goods;
            // 41 records at 20 per page need 3 pages (two full pages plus one record), which the
            // next line checks.
            Assert.Equal(1L, dal.PagingForHouse1(" where 1=1", 20, 1, out records, out pages).First());
            Assert.Equal(new[] { 41, 3 }, new[] { records, pages });
            // The same 41 records at 41 per page fit on exactly 1 page, so the count rounds up
            // only when a remainder is left.
            dal.PagingForHouse1(" where 1=1", 41, 1, out records, out pages);
            Assert.Equal(1, pages);
            Assert.Equal(2L, dal.PagingByCondition(" where 1=1", 20, 1, out records, out pages).First());
            Assert.Equal(2L, dal.PagingByConditionEx(" where 1=1", 20, 1, out records, out pages).First());
            // This overload passes a field list, and it is asked for page 2; r[4] checks the order
            // of the four inputs.
            Assert.Equal(3L, dal.PagingByCondition(" where 1=1", "FormCode", 20, 2, out records, out pages).First());
            Assert.Equal(new[] { 41, 3 }, new[] { records, pages });
            // The sums 999.5 and 900 come from the SumPrice2 answer.
            Assert.Equal(4L, dal.PagingByCondition(" where 1=1", 20, 1, out records, out pages, out all, out goods, false).First());
            Assert.Equal(new[] { 999.5m, 900m }, new[] { all, goods });
            // This call meets the SumPrice4 answer, whose outputs are all DBNull, and every out
            // value must then fall back to 0.
            dal.PagingSplitByCondition(" where 1=1", 20, 1, out records, out pages, out all, out goods, true);
            Assert.Equal(new[] { 0, 0 }, new[] { records, pages });
            Assert.Equal(new[] { 0m, 0m }, new[] { all, goods });

            IReadOnlyList<Request> r = Server.Requests;
            Assert.Equal(new object[] { " where 1=1", 20, 1 }, r[0].Values().Take(3));
            Assert.Equal("SelnotecQuery", r[0].Database);
            Assert.Equal(new object[] { " where 1=1", "FormCode", 20, 2 }, r[4].Values().Take(4));
            // The summed paging call runs on SelnotecQuery, while the split call at r[6] runs on
            // the Selnotec database.
            Assert.Equal("SelnotecQuery", r[5].Database);
            Assert.Equal("Selnotec", r[6].Database);
        }

        [Fact]
        public void TheFinanceAndHouseListsBuildTheirConditionsFromEachCriterion()
        {
            Server.Query("select count(*) from View_OrderPay", call => Answer.Scalar(3));
            Server.Query("select count(*) from View_OrderForm(nolock)", call => Answer.Scalar(0));
            // The paged row query is recognised by its RowNo window; it returns a row only when
            // the text reads from View_OrderPay, so the warehouse paging calls get empty pages.
            Server.Query("as PagedRows where RowNo between @FirstRow and @LastRow", call => Answer.Rows(call.Text.Contains("View_OrderPay") ? OrderKit.Forms(1) : OrderKit.Forms()));
            Server.Query("from   View_OrderPay", call => OrderKit.Rows());
            Server.Query("from   View_OrderForm(nolock)", call => OrderKit.Rows(3));
            Server.Query("isnull(sum(PaidPrice),0) PaidPrice  from OrderForm", call => Answer.Rows(Data.Table("TotalPrice,GoodsPrice,PaidPrice", Data.Row(300m, 280m, 100m))));

            OrderForm dal = new OrderForm();
            DateTime day = new DateTime(2026, 12, 1);
            // The same `PagingInfo` carries the page request in and receives the total record
            // count from the count query.
            PagingInfo page = new PagingInfo { PageNo = 1, PageSize = 20 };
            Assert.Equal(1L, dal.PagingForFinancy(0, day, day, 0, 0, page, -1).First());
            Assert.Equal(3, page.Records);
            // The row stub for View_OrderPay returns no rows, and the method is expected to return
            // null for that.
            Assert.Null(dal.ListForFinancy(7, day, day, 1, -1, 0));
            decimal total, goodsSum, paid;
            dal.SumPriceForFinancy(7, day, day, 2, 1, 1, out total, out goodsSum, out paid);
            Assert.Equal(new[] { 300m, 280m, 100m }, new[] { total, goodsSum, paid });
            dal.ListForFinancy(0, day, day, 3, 0, -1);
            // The count for View_OrderForm is 0 and the page comes back null; each
            // `PagingForHouse` call still sends a count and then a page query, which is why its
            // count queries sit at t[5], t[7], t[9] and onward.
            Assert.Null(dal.PagingForHouse(0, 0, 0, day, day, 1000, 0, page, -1));
            dal.PagingForHouse(0, 1, 7, day, day, 2, -1, page, 0);
            dal.PagingForHouse(1, 1, 0, day, day, 2, 1, page, 1);
            dal.PagingForHouse(2, 1, 0, day, day, 2, 0, page, 2);
            dal.PagingForHouse(2, 0, 0, day, day, 2, 0, page, 3);
            dal.PagingForHouse(2, 0, 0, day, day, 2, 0, page, 4);
            Assert.Equal(3L, dal.ListForHouse(0, 0, null, day, day, 1000, 0, -1).First());
            dal.ListForHouse(2, 1, "7,9", day, day, 2, 1, 4);

            // Whitespace runs are collapsed to one space, so the assertions do not depend on how
            // the SQL is laid out.
            string[] t = Server.Requests.Select(x => Regex.Replace(x.Text, @"\s+", " ")).ToArray();
            // The finance range runs from midnight of the given day to one second before the next
            // midnight.
            string range = string.Format(" where DeliverTime>='{0:s}' and DeliverTime<='{1:s}'", day.Date, day.Date.AddDays(1).AddSeconds(-1));
            // The warehouse `between` ends at the next midnight itself rather than one second
            // before it.
            string between = string.Format(" between '{0:s}' and '{1:s}' ", day.Date.ToString("s"), day.AddDays(1).Date.ToString("s"));
            Assert.EndsWith("from View_OrderPay" + range, t[0]);
            Assert.EndsWith(range + " and ExpressCompanyID=7 and (status=5 or status=6 or status=-6 or status>=20 ) and SendHouseSign=0 and PaidPrice<(Price+TransferPrice+AdditionalPrice) order by DeliverTime", t[2]);
            Assert.EndsWith("from OrderForm" + range + " and ExpressCompanyID=7 and (status=5 or status=6 or status>=20 ) and SendHouseSign=1 and PaidPrice>=(Price+TransferPrice+AdditionalPrice) ", t[3]);
            Assert.EndsWith(range + " and (status=-6 ) order by DeliverTime", t[4]);
            // With every criterion off and status 1000, the paging count query carries no filter
            // beyond "1 = 1".
            Assert.EndsWith("from View_OrderForm(nolock) where 1 = 1", t[5]);
            Assert.EndsWith(" where DeliverTime" + between + "and ExpressCompanyID=7 and status=2 and (housecode = '0101' and SendHouseSign = 0) and PaidPrice<(Price+TransferPrice+AdditionalPrice) ", t[7]);
            Assert.EndsWith(" where PostTime" + between + "and status=2 and (SendHouseSign=0 and housecode = '0201' ) and PaidPrice>=(Price+TransferPrice+AdditionalPrice) ", t[9]);
            Assert.EndsWith(" where HandInTime" + between + "and status=2 and (SendHouseSign=0 and housecode = '0301')", t[11]);
            Assert.EndsWith(" where 1 = 1 and status=2 and (SendHouseSign=1 and housecode = '0101')", t[13]);
            Assert.EndsWith(" where 1 = 1 and status=2 and (SendHouseSign=2 and housecode = '0101')", t[15]);
            // With the same status 1000, `ListForHouse` instead adds the fixed list
            // in(2,3,4,5,6,12).
            Assert.EndsWith("from View_OrderForm(nolock) where 1 = 1 and status in(2,3,4,5,6,12) order by DeliverTime", t[17]);
            // The express company text "7,9" is placed inside in( ... ) as given, and the last
            // argument 4 selects SendHouseSign=2 with house 0101.
            Assert.EndsWith(" where HandInTime" + between + "and ExpressCompanyID in( 7,9) and status=2 and (SendHouseSign=2 and housecode = '0101') and PaidPrice>=(Price+TransferPrice+AdditionalPrice) order by DeliverTime", t[18]);
        }
    }
}
