/*
 * Checks that the Stat report class calls the right procedures and queries with the right
 * arguments. It also checks how Stat turns the answers into tables, pair arrays, out values and
 * strings. Answers are registered on Server for a procedure signature or for text the SQL
 * contains, and the checks read back Server.Requests in issue order. Most methods go to the
 * SelnotecQuery database over the shared range Begin to End. The exceptions shown here are a
 * category stock call that runs on Selnotec and the calls that widen a single moment to a whole
 * day.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Report;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Report
{
    public class StatTests : StandInTest
    {
        private static readonly DateTime Begin = new DateTime(2026, 12, 1), End = new DateTime(2026, 12, 31);

        public StatTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TimeRangeStatisticsRunTheirProcedureOverThePeriod()
        {
            Stat stat = new Stat();
            // Methods that return a DataSet are read through their first table; GetSuitStat,
            // GetSuitStatAllOrders and GetBrandHourlySalesData return a DataTable directly.
            var stats = new (string Procedure, Func<DataTable> Run)[]
            {
                ("StatOrderByArea", () => stat.GetAreaOrderStat(Begin, End).Tables[0]), ("StatOrderByCity", () => stat.GetCityOrderStat(Begin, End).Tables[0]),
                ("StatOrderByCategory", () => stat.GetProductCategoryStat(Begin, End).Tables[0]), ("StatOrderByMedia", () => stat.GetOrderByMedia(Begin, End).Tables[0]),
                ("StatShirt", () => stat.GetShirtStat(Begin, End).Tables[0]), ("StatPants", () => stat.GetPantsStat(Begin, End).Tables[0]),
                ("StatPantsAllOrders", () => stat.GetPantsStatAllOrders(Begin, End).Tables[0]), ("StatOrderBySuit", () => stat.GetSuitStat(Begin, End)),
                ("StatValidOrderByBrand", () => stat.StatValidOrderByBrand(Begin, End).Tables[0]), ("StatAllOrderByBrand", () => stat.StatAllOrderByBrand(Begin, End).Tables[0]),
                ("StatAllOrderByArea", () => stat.GetAreaAllOrderStat(Begin, End).Tables[0]), ("StatAllOrderByCity", () => stat.GetCityAllOrderStat(Begin, End).Tables[0]),
                ("StatAllOrderByCategory", () => stat.GetProductCategoryAllStat(Begin, End).Tables[0]), ("StatAllOrderByMedia", () => stat.GetAllOrderByMedia(Begin, End).Tables[0]),
                ("StatShirtAllOrders", () => stat.GetShirtStatAllOrders(Begin, End).Tables[0]), ("StatAllOrderBySuit", () => stat.GetSuitStatAllOrders(Begin, End)),
                ("StatBrandHourly", () => stat.GetBrandHourlySalesData(new DateTime(2026, 12, 1, 15, 30, 0))),
                ("StatCS", () => stat.CSReport(Begin, End).Tables[0]), ("ProcAfterSaleViewRepetitiousChanges", () => stat.RepetitiousChangeView(Begin, End).Tables[0]),
                ("StatDAPSum", () => stat.GetDAPStat(Begin, End).Tables[0]), ("StatCODSum", () => stat.GetCODStat(Begin, End).Tables[0]),
            };
            foreach (var s in stats)
            {
                // The answer echoes the called procedure's name with any square brackets trimmed,
                // so each row proves which procedure a method ran.
                Server.Procedure(s.Procedure, "@BeginTime datetime, @EndTime datetime", call => Data.One("Name", call.Text.Trim('[', ']')));
                Assert.Equal(s.Procedure, s.Run().Rows[0][0]);
            }

            Assert.All(Server.Requests, r => Assert.Equal("SelnotecQuery", r.Database));
            // The hourly brand report is excluded because it does not send the range: as the next
            // assert shows, it turns an afternoon moment into that day's midnight and the
            // following midnight.
            Assert.All(Server.Requests.Where(r => r.Text != "StatBrandHourly"), r => Assert.Equal(new object[] { Begin, End }, r.Parameters.Select(p => p.Value)));
            Assert.Equal(new object[] { Begin, Begin.AddDays(1) }, Server.Requests.Single(r => r.Text == "StatBrandHourly").Parameters.Select(p => p.Value));
        }

        [Fact]
        public void SummariesAndFiguresAreReadFromTheOutputs()
        {
            // @Result holds name and value pairs separated by ';' with ',' between name and value;
            // GetSummary splits it into two-element string arrays.
            Server.Procedure("StatSummary200810", "@BeginTime datetime, @EndTime datetime, @Result nvarchar(4000) output", call => new Answer { Outputs = { ["@Result"] = "订单,12;金额,3400" } });
            // The trailing ';' must not produce an empty pair, since the expected result has only
            // two entries.
            Server.Procedure("ReturnReplaceBaseStat", "@BeginTime datetime, @EndTime datetime, @Result nvarchar(4000) output", call => new Answer { Outputs = { ["@Result"] = "顺丰,3;圆通,1;" } });
            Server.Procedure("ProcAfterSaleView2", "@BeginTime datetime, @EndTime datetime, @Orders int output, @OrdersSum int output, @ChangeOut int output", call => new Answer { Tables = { Data.Table("A", Data.Row(1)) }, Outputs = { ["@Orders"] = 5, ["@OrdersSum"] = 9, ["@ChangeOut"] = 2 } });
            Server.Procedure("ZxjStockStatEx", "@ProductCode varchar(50), @PurchaseAmount int, @PurchaseTime varchar(20), @T1 datetime, @T2 datetime, @Result nvarchar(200) output", call => new Answer { Outputs = { ["@Result"] = "建议追加 30" } });
            // @Sum comes back as DBNull, which GetSentOrderCost turns into 0 for its out argument,
            // while @Cost becomes the return value.
            Server.Procedure("StatSentOrderCost", "@BeginTime datetime, @EndTime datetime, @Orders int output, @Sum decimal(18,2) output, @Cost decimal(18,2) output", call => new Answer { Outputs = { ["@Orders"] = 7, ["@Sum"] = DBNull.Value, ["@Cost"] = 88.5m } });

            Stat stat = new Stat();
            Assert.Equal(new[] { new[] { "订单", "12" }, new[] { "金额", "3400" } }, stat.GetSummary(Begin, End));
            Assert.Equal(new[] { new[] { "顺丰", "3" }, new[] { "圆通", "1" } }, stat.GetReturnReplaceBaseStat(Begin, End));
            int orders, ordersSum, changeOut;
            // The out arguments are read from @Orders, @OrdersSum and @ChangeOut in that order.
            stat.AfterSalesView(Begin, End, out orders, out ordersSum, out changeOut);
            Assert.Equal(new[] { 5, 9, 2 }, new[] { orders, ordersSum, changeOut });
            Assert.Equal("建议追加 30", stat.GetProductForecast("A100", 100, "2026-12-20", Begin, End));
            decimal sum;
            Assert.Equal(88.5m, stat.GetSentOrderCost(Begin, End, out orders, out sum));
            Assert.Equal(7, orders);
            Assert.Equal(0m, sum);

            // Request 3 is the forecast call: product code, purchase amount, purchase time string,
            // then the range.
            Assert.Equal(new object[] { "A100", 100, "2026-12-20", Begin, End }, Server.Requests[3].Parameters.Take(5).Select(p => p.Value));
            // The output parameters of the sent-order cost call are sent with the initial values
            // 0, 0 and 0.
            Assert.Equal(new object[] { 0, 0m, 0m }, Server.Requests[4].Parameters.Skip(2).Select(p => p.Value));

            // Re-registering replaces the earlier answer; an empty @Result must give an empty
            // array rather than one empty pair.
            Server.Procedure("ReturnReplaceBaseStat", "@BeginTime datetime, @EndTime datetime, @Result nvarchar(4000) output", call => new Answer { Outputs = { ["@Result"] = "" } });
            Assert.Empty(stat.GetReturnReplaceBaseStat(Begin, End));
        }

        [Fact]
        public void ParameterisedReportsSendTheirArguments()
        {
            DataTable rows = Data.Table("Name", Data.Row("x"));
            Server.Procedure("StatHot", "@BeginTime datetime, @EndTime datetime, @Rows int", call => Answer.Rows(rows));
            Server.Procedure("StatHotAllValid", "@BeginTime datetime, @EndTime datetime, @Rows int", call => Answer.Rows(rows));
            Server.Procedure("StatCSEx2", "@Condition nvarchar(2000), @GroupBy nvarchar(200), @StartDate varchar(30), @EndDate varchar(30), @Dept nvarchar(50)", call => Answer.Rows(rows));
            // StatSuit answers rows only when @ValidOrderOnly is true; the false call gets a table
            // with the same columns but no rows, for which StatSuitSalesData returns null.
            Server.Procedure("StatSuit", "@BeginTime datetime, @EndTime datetime, @ValidOrderOnly bit", call => call["@ValidOrderOnly"].Equals(true) ? Answer.Rows(rows) : Answer.Rows(rows.Clone()));
            Server.Procedure("ProcPartCostStatX", "@beginDate datetime", call => Answer.Rows(rows));
            // The answer has a leading 序号 column, which GetRedeploySuggestion removes, leaving
            // only 货位.
            Server.Query("from ReportRedeploySuggestion where [到货时间]>=@BeginTime", call => Answer.Rows(Data.Table("序号,货位", Data.Row(1, "A-01"))));
            Server.Procedure("ProcReturnReportForPerson", "@start datetime, @byDayOrByWeek int, @byPerson int, @employeeNo nvarchar(50)", call => Answer.Rows(rows));
            Server.Procedure("ProcReturnReportForTotal", "@start datetime, @byDayOrByWeek int", call => Answer.Rows(rows));

            Stat stat = new Stat();
            Assert.Single(stat.GetHotSales(Begin, End, 20).Rows);
            Assert.Single(stat.GetValidHotSales(Begin, End, 10).Rows);
            Assert.Single(stat.CSReport(Begin, End, " and 1=1", "Dept", "客服部").Tables[0].Rows);
            Assert.Single(stat.StatSuitSalesData(Begin, End, true).Rows);
            Assert.Null(stat.StatSuitSalesData(Begin, End, false));
            Assert.Single(stat.GetCategoryStocksStat(Begin).Tables[0].Rows);
            // A time of 10:00 is passed, yet request 6 shows the query gets that day's midnight
            // and the next midnight.
            DataTable suggestion = stat.GetRedeploySuggestion(new DateTime(2026, 12, 1, 10, 0, 0));
            Assert.Equal(new[] { "货位" }, suggestion.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Single(stat.GetReturnReplaceStatForPerson(End, 1, 0, "E001").Rows);
            Assert.Single(stat.GetReturnReplaceStatForTotal(End, 2).Rows);

            // Request order: 0 and 1 the two hot-sales calls, 2 the condition CS report, 3 and 4
            // the suit calls, 5 the category stock call, 6 the redeploy query, 7 and 8 the return
            // reports.
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(20, requests[0]["@Rows"]);
            // This CSReport overload sends the condition and group-by text as given, the dates as
            // sortable "s" strings, and the department last.
            Assert.Equal(new object[] { " and 1=1", "Dept", Begin.ToString("s"), End.ToString("s"), "客服部" }, requests[2].Parameters.Select(p => p.Value));
            // The category stock procedure runs against Selnotec rather than SelnotecQuery.
            Assert.Equal("Selnotec", requests[5].Database);
            Assert.Equal(new object[] { Begin, Begin.AddDays(1) }, requests[6].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { End, 1, 0, "E001" }, requests[7].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { End, 2 }, requests[8].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void GiftCardUsageListsEachOrderWithTheProductsItBought()
        {
            // Three orders used cards, but only the first two have detail rows below, so the third
            // covers an order with no products.
            Server.Query("where c.UsedSum>0 and BatchId=@BatchId", call => Answer.Rows(Data.Table("卡号,订单号", Data.Row("C1", 2001L), Data.Row("C2", 2002L), Data.Row("C3", 2003L))));
            Server.Query("select FormCode,ProductName from OrderDetail (nolock) where FormCode in", call => Answer.Rows(Data.Table("FormCode,ProductName", Data.Row(2001L, "衬衫"), Data.Row(2001L, "长裤"), Data.Row(2002L, "领带"))));

            // The batch id contains a quote: the first query takes it unchanged as @BatchId, while
            // the second inlines it with the quote doubled.
            DataTable usage = new Stat().GetGiftCardUsage("B'7");

            // The product names of one order are joined with commas into a new 商品 column, and an
            // order with no detail rows gets an empty string.
            Assert.Equal(new object[] { "衬衫,长裤", "领带", "" }, usage.Rows.Cast<DataRow>().Select(r => r["商品"]));
            Assert.Equal("B'7", Server.Requests[0]["@BatchId"]);
            Assert.Contains("BatchId='B''7'", Server.Requests[1].Text);
        }

        [Fact]
        public void ReturnAndSendStatisticsAddMonthSeriesAndFilterOnlyWhenAsked()
        {
            Server.Query("FROM dbo.ReturnsDetail(nolock) T1", call => Data.One("SumAmount", 3));
            Server.Query("into #orderForm_table from orderForm(nolock)", call => Data.One("OrderSumAmount", 9));
            Server.Query("Select HouseCode,HouseName From StoreHouse Where HouseName Like'%零库%'", call => Data.One("HouseCode", "BJ"));
            Server.Query("Select BrandId,Brand From Brand", call => Data.One("Brand", "S"));
            Server.Query("From ReturnReason Where isDelete=0", call => Data.One("Reason", "偏大"));
            Server.Query("from ReturnReasonReportTemplate(nolock)", call => Data.One("columnName", "质量"));
            Server.Query("select reason from returnReason(nolock)", call => Data.One("reason", "偏小"));
            Server.Query("dbo.GetCategoryName(c.categorycode) CategoryName", call => Data.One("CategoryName", "衬衫"));

            Stat stat = new Stat();
            // The two flags are set together in every pair of calls, so together they switch the
            // month column and the series and colour columns on or off; filter text is appended
            // only when it is not null or empty.
            stat.GetReturnReplaceProductsStatForNew(Begin, End, " and Brand='S'", true, true);
            stat.GetReturnReplaceProductsStatForNew(Begin, End, null, false, false);
            stat.GetReturnReplaceProductsStat(Begin, End, " and Brand='S'", true, true);
            stat.GetReturnReplaceProductsStat(Begin, End, "", false, false);
            stat.GetSendProductAmountForNew(Begin, End, " and HouseCode='BJ'", " and Brand='S'", true, true);
            stat.GetSendProductAmountForNew(Begin, End, null, null, false, false);
            stat.GetSendProductAmount(Begin, End, " and HouseCode='BJ'", " and Brand='S'", true, true);
            Assert.Equal(9, stat.GetSendProductAmount(Begin, End, "", "", false, false).Rows[0][0]);
            Assert.All(new[] { stat.GetAllStoreHouse(), stat.GetAllBrand(), stat.GetReturnReason(), stat.GetReturnReasonForAddReason(), stat.GetReturnReasonByCategoryName("鞋"), stat.GetCategoryCodeAndName() },
                t => Assert.Single(t.Rows));

            string[] texts = Server.Requests.Select(r => r.Text).ToArray();
            // With both flags on, the month name from AuditTime leads the select, the group-by and
            // the order-by, and the series and colour columns are added.
            Assert.StartsWith("SELECT DATENAME(month ,AuditTime) AuditMonth,T2.Categorycode,Reason,T3.ReasonId,SUM(T1.amount) SumAmount,Brand,ProductSerialName,Color FROM", texts[0]);
            Assert.EndsWith("and len(T5.ReasonId)=3 and Brand='S' Group By DATENAME(month ,AuditTime),T2.Categorycode,Reason,T3.ReasonId,Brand,ProductSerialName,color Order By DATENAME(month ,AuditTime),Brand", texts[0]);
            // With a null filter and both flags off, the statement groups only by category,
            // reason, reason id and brand.
            Assert.EndsWith("and len(T5.ReasonId)=3 Group By T2.Categorycode,Reason,T3.ReasonId,Brand Order By Brand", texts[1]);
            // texts[2] comes from GetReturnReplaceProductsStat with filter and flags, and it joins
            // ReturnReason as T3.
            Assert.Contains("left join  ReturnReason (nolock)T3", texts[2]);
            Assert.EndsWith("end)<>3 Group By T2.Categorycode,Reason,Brand Order By Brand", texts[3]);
            // The house filter follows the OrderType=1 condition and the brand filter goes after
            // where 1=1, so the two filters land in different parts of the send statement.
            Assert.Contains("OrderType=1  and HouseCode='BJ' select returnsCode", texts[4]);
            Assert.Contains(" select p.DeliverMonth,c.Categorycode,sum(isnull(OrderSumAmount,0)) OrderSumAmount,Brand,ProductSerialName,Color from", texts[4]);
            // Even with the flags off, the inner step groups by month and product code and joins
            // on DeliverMonth; only the outer select drops the month, series and colour columns.
            Assert.Contains("group by f.DeliverMonth,productCode", texts[5]);
            Assert.Contains("on p.productCode=t.productCode and p.DeliverMonth=t.DeliverMonth", texts[5]);
            Assert.Contains("where 1=1  and Brand='S' group by p.DeliverMonth,c.Categorycode,Brand,ProductSerialName,Color drop table", texts[4]);
            Assert.Contains(" select c.Categorycode,sum(isnull(OrderSumAmount,0)) OrderSumAmount,Brand from", texts[5]);
            Assert.Contains("and OrderType=1  and HouseCode='BJ' select DateName(month ,DeliverTime) DeliverMonth", texts[6]);
            // The temporary table #orderForm_table is dropped at the end of the same batch.
            Assert.EndsWith("group by c.Categorycode,Brand drop table #orderForm_table", texts[7]);
            Assert.Equal(new object[] { Begin, End }, Server.Requests[0].Parameters.Select(p => p.Value));
            // Request 12 is the fifth lookup, GetReturnReasonByCategoryName, whose category name
            // goes out as @CategoryName.
            Assert.Equal("鞋", Server.Requests[12]["@CategoryName"]);
        }
    }
}
