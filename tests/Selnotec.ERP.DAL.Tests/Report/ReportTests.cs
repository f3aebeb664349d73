/*
 * Checks that the Report data-access class sends the expected procedure calls and SQL to the test
 * server. It also checks how the class maps the answers into readers, data sets, out arguments or
 * messages. Each test first registers answers on Server, either for a named procedure with its
 * parameter signature or for SQL that contains a given piece of text. It then calls Report methods
 * and inspects Server.Requests, which keeps every statement in the order it was issued, so the
 * request indexes in the asserts depend on the exact sequence of calls above them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.Common.Data;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Report
{
    public class ReportTests : StandInTest
    {
        private const string SaleQuery = "@BeginDate varchar(20), @EndDate varchar(20), @HouseCode varchar(20), @Condition nvarchar(2000), @ProductCode varchar(50), @Size varchar(20), @Style varchar(20), @CategoryTotal varchar(20), @CategoryCode varchar(50), @BrandCode varchar(50)";

        public ReportTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// A fresh Report for every call, so no assertion depends on state kept between calls.
        /// </summary>
        private static ERP.DAL.Report.Report Report()
        {
            return new ERP.DAL.Report.Report();
        }

        [Fact]
        public void StockAndSummaryReportsReadTheDayOfTheReadOnlyDatabase()
        {
            // One-row table reused as the answer for several stock statements, so each of those
            // methods can be checked with Assert.Single.
            DataTable stock = Data.Table("ProductCode,Storage", Data.Row("A100", 5));
            Server.Procedure("ProcReportSummaryStat", "@Begin varchar(8), @End varchar(8)", call => Data.One("Orders", 42));
            Server.Procedure("ProcReportStoragePagingByDateNo", "@DateNo varchar(8), @ProductCode varchar(50), @HouseCode varchar(20), @PageSize int, @PageNo int, @Records int output, @Pages int output, @SumType decimal(18,2) output, @SumStorage decimal(18,2) output",
                call => new Answer { Tables = { stock }, Outputs = { ["@Records"] = 31, ["@Pages"] = 4, ["@SumType"] = 12m, ["@SumStorage"] = 300m } });
            // Answers the distinct product count; GetStockByProductCode returns this scalar
            // through its out argument, which is why 2 is expected later.
            Server.Query("select count(distinct  ProductCode)  from ReportStorage", call => Answer.Scalar(2));
            Server.Query("select * from ReportStorage where DateNo='20261201'", call => Answer.Rows(stock));
            Server.Query("from ReportStorage where DateNo='20261201'", call => Answer.Rows(stock));
            Server.Query("select * from ReportHourly where DateNo='20261201'", call => Answer.Rows(Data.Table("Hour,Orders", Data.Row(9, 3))));
            Server.Procedure("ProcAfterSaleDetail", "@Year int, @Month int", call => Answer.Rows(stock));
            // Every date-driven call uses this day, sent as an eight-digit DateNo string.
            DateTime day = new DateTime(2026, 12, 1);

            // GetSummary returns an open reader rather than a table; its first row carries the
            // Orders value from the registered procedure.
            using (SqlDataReader reader = Report().GetSummary(day, day.AddDays(6)))
            {
                Assert.True(reader.Read());
                Assert.Equal(42, reader["Orders"]);
            }
            int records, pages;
            decimal sumType, sumStorage;
            // Page size 10 and page 2 go out as inputs, and the four out arguments are filled from
            // the procedure's outputs @Records, @Pages, @SumType and @SumStorage.
            Assert.Single(Report().PagingByDateNo(day, "A1", "BJ", 10, 2, out records, out pages, out sumType, out sumStorage).Tables[0].Rows);
            Assert.Equal(new object[] { 31, 4, 12m, 300m }, new object[] { records, pages, sumType, sumStorage });
            Assert.Single(Report().GetStockByProductCode(day, "A1", "BJ", out sumType).Tables[0].Rows);
            Assert.Equal(2m, sumType);
            // The empty house code, like the empty code passed to GetStocksExcel below, selects
            // the statement variant without the house filter.
            Report().GetStockByProductCode(day, "A1", "", out sumType);
            Report().GetStocksExcel(day, "BJ");
            Report().GetStocksExcel(day, "");
            Assert.Equal(3, Report().GetHourlyOrders(day).Tables[0].Rows[0]["Orders"]);
            Assert.Single(Report().GetAfterSaleDetail(2026, 12).Tables[0].Rows);

            // Expected order: 0 summary, 1 paging, 2 and 3 the stock call with a house code, 4 and
            // 5 the one without, 6 and 7 the two Excel exports, 8 hourly orders, 9 after-sale
            // detail.
            Request[] requests = Server.Requests.ToArray();
            // Both ends of the range are formatted as yyyyMMdd strings, the end being the day plus
            // six.
            Assert.Equal(new object[] { "20261201", "20261207" }, requests[0].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "20261201", "A1", "BJ", 10, 2 }, requests[1].Parameters.Take(5).Select(p => p.Value));
            Assert.EndsWith("and HouseCode=@HouseCode", requests[2].Text);
            Assert.EndsWith("and HouseCode=@HouseCode", requests[3].Text);
            // Without a house code the stock SQL ends on the product-code prefix match instead of
            // the house filter.
            Assert.EndsWith("Productcode like @ProductCode + '%'", requests[5].Text);
            Assert.Contains("and HouseCode=@HouseCode", requests[6].Text);
            Assert.DoesNotContain("HouseCode=@HouseCode", requests[7].Text);
            Assert.Equal(new object[] { 2026, 12 }, requests[9].Parameters.Select(p => p.Value));
            Assert.All(requests, r => Assert.Equal("SelnotecQuery", r.Database));
        }

        [Fact]
        public void SalesAmountsAreQueriedWithTheirTotals()
        {
            // The outputs come back as records 1, pages 1 and sums 2 through 6, so the comparison
            // below shows each out argument is tied to the right output.
            Server.Procedure("ProcSalesAmountByCondition", "@startDate varchar(30), @endDate varchar(30), @houseCode varchar(20), @condition nvarchar(3000), @iscollect bit, @pageSize int, @pageNo int, @records int output, @pages int output, @SumForOrder decimal(18,2) output, @SumOrderTotal decimal(18,2) output, @SumPurchaseOnWay decimal(18,2) output, @SumRedeployQuantity decimal(18,2) output, @SumType decimal(18,2) output",
                call => new Answer { Tables = { Data.Table("ProductCode", Data.Row("A100")) }, Outputs = { ["@records"] = 1, ["@pages"] = 1, ["@SumForOrder"] = 2m, ["@SumOrderTotal"] = 3m, ["@SumPurchaseOnWay"] = 4m, ["@SumRedeployQuantity"] = 5m, ["@SumType"] = 6m } });
            Server.Procedure("ProcSalesAmountByConditionExcel", "@Condition nvarchar(3000), @IsCollect bit, @StartDate varchar(30), @EndDate varchar(30), @HouseCode varchar(20)", call => Data.One("ProductCode", "A100"));

            int records, pages;
            decimal forOrder, orderTotal, onWay, redeploy, type;
            // The paged overload takes the collect flag as the int 1, which reaches the procedure
            // as bit true; the Excel overload below passes 0, sent as false, and puts the
            // condition first.
            DataSet sales = Report().GetSalesInfo("2026-12-01", "2026-12-31", "BJ", " and 1=1", 1, 20, 1, out records, out pages, out forOrder, out orderTotal, out onWay, out redeploy, out type);
            Assert.Equal("A100", Report().GetSalesInfo(" and 1=1", 0, "2026-12-01", "2026-12-31", "BJ").Tables[0].Rows[0][0]);

            Assert.Single(sales.Tables[0].Rows);
            Assert.Equal(new object[] { 1, 1, 2m, 3m, 4m, 5m, 6m }, new object[] { records, pages, forOrder, orderTotal, onWay, redeploy, type });
            Assert.Equal(new object[] { "2026-12-01", "2026-12-31", "BJ", " and 1=1", true, 20, 1 }, Server.Requests[0].Parameters.Take(7).Select(p => p.Value));
            Assert.Equal(new object[] { " and 1=1", false, "2026-12-01", "2026-12-31", "BJ" }, Server.Requests[1].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void SaleQueriesPickThePointOrPlainProcedureAndReportAFailureAsItsMessage()
        {
            // Keys use the casing the sale-query methods read; the begin date carries surrounding
            // spaces to show it is trimmed before it becomes @BeginDate, and @productType chooses
            // between the point and plain procedures.
            Hashtable query = new Hashtable
            {
                ["@productType"] = "1", ["@begindate"] = " 2026-12-01 ", ["@enddate"] = "2026-12-31", ["@housecode"] = "BJ", ["@condition"] = "", ["@productcode"] = "A1",
                ["@size"] = "L", ["@style"] = "", ["@categoryTotal"] = "0", ["@categorycode"] = "11", ["@brandCode"] = "2", ["@developId"] = "D1"
            };
            // Each entry pairs a sale-query method with the procedure it must call when
            // @productType is "1" (Point) and when it is "0" (Plain).
            var queries = new (Func<Hashtable, object> Run, string Point, string Plain)[]
            {
                (Report().mGetSaleQuery, "ProcProductSealPointQueryStatx", "ProcProductSealQueryStatx"),
                (Report().mGetSaleQuery1, "ProcProductSealQueryStatxByNoneAndSizeDayPoint", "ProcProductSealQueryStatxByNoneAndSizeDay"),
                (Report().mGetSaleQuery2, "ProcProductSealQueryStatxByNoneAndSizeMonthPint", "ProcProductSealQueryStatxByNoneAndSizeMonth"),
                (Report().mGetSaleQuery3, "ProcProductSealQueryStatxByCategoryDayPoint", "ProcProductSealQueryStatxByCategoryDay"),
                (Report().mGetSaleQuery4, "ProcProductSealQueryStatxByCategoryMonthPoint", "ProcProductSealQueryStatxByCategoryMonth"),
                (Report().mGetSaleQuery5, "ProcProductSealQueryStatxByStyleDayPoint", "ProcProductSealQueryStatxByStyleDay"),
                (Report().mGetSaleQuery6, "ProcProductSealQueryStatxByStyleMonthPoint", "ProcProductSealQueryStatxByStyleMonth"),
            };
            // Each pass issues two requests, point then plain, so request 0 is the first method's
            // point call and request 2 the second method's point call, which carries @DevelopId.
            foreach (var q in queries)
            {
                string parameters = q.Point == "ProcProductSealPointQueryStatx" ? SaleQuery : SaleQuery + ", @DevelopId varchar(20)";
                Server.Procedure(q.Point, parameters, call => Data.One("Kind", "point"));
                Server.Procedure(q.Plain, parameters, call => Data.One("Kind", "plain"));
                query["@productType"] = "1";
                Assert.Equal("point", ((DataTable)q.Run(query)).Rows[0][0]);
                query["@productType"] = "0";
                Assert.Equal("plain", ((DataTable)q.Run(query)).Rows[0][0]);
            }
            Assert.Equal("2026-12-01", Server.Requests[0]["@BeginDate"]);
            Assert.Equal("D1", Server.Requests[2]["@DevelopId"]);
            Assert.All(Server.Requests, r => Assert.Equal("SelnotecQuery", r.Database));

            // After the loop @productType is still "0", so mGetSaleQuery calls the plain
            // procedure; that procedure now fails with error 1205, and the method returns the
            // error message instead of a table, which is why these methods return object.
            Server.Procedure("ProcProductSealQueryStatx", SaleQuery, call => Answer.Fail(1205, "Transaction was deadlocked"));
            Assert.Equal("Transaction was deadlocked", Report().mGetSaleQuery(query));
        }

        [Fact]
        public void ProductSalesAreFilteredByCodeOrByCategoryPropertiesAndBrandsAndPaged()
        {
            Server.Query("FROM ReportSales a", call => Data.One("商品编码", "A100"));
            Server.Query("select count(*) from (select  a.ProductCode", call => Answer.Scalar(42));
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 31);

            // The product code is trimmed and used as a like prefix; when a code is given the
            // brand list is not applied, as the check for BrandId shows.
            Assert.Equal("A100", Report().QueryProductSales(" A1 ", 5, null, begin, end, null, new List<string> { "3" }).Rows[0][0]);
            // With no code, category 5 matches itself and its child categories, each property pair
            // becomes a ClothesCode subquery, and the brands are quoted into an in list.
            Report().QueryProductSales("", 5, new Dictionary<int, int> { { 7, 70 } }, begin, end, null, new List<string> { "3", "4" });
            Report().QueryProductSales(null, 0, null, begin, end, new List<string> { "11" }, null);
            // Page 2 of size 10 covers rows 11 to 20, and the count query's 42 is written back to
            // pager.Records.
            PagingInfo pager = new PagingInfo { PageNo = 2, PageSize = 10 };
            Report().QueryProductSalesByPager(pager, "A1", 0, null, begin, end, null, null);

            string[] texts = Server.Requests.Select(r => r.Text).ToArray();
            // The range runs from begin inclusive to the day after end exclusive, both as DateNo
            // strings.
            Assert.Contains("where a.DateNo>='20261201' and a.DateNo<'20270101' and a.ProductCode like 'A1%' group by", texts[0]);
            Assert.DoesNotContain("BrandId", texts[0]);
            Assert.Contains("b.CategoryCode in (select ChildCategoryCode from New_Category_Relation \r\nwhere categorycode= 5) or b.CategoryCode=5)", texts[1]);
            Assert.Contains("and b.ClothesCode in (  (SELECT ClothesCode FROM New_Clothes_Info where PropertyID=7 and PropertyValueID=70))", texts[1]);
            Assert.Contains("and bd.BrandId in ('3','4') group by", texts[1]);
            Assert.Contains("where categorycode in ('11')) or b.CategoryCode in ('11'))", texts[2]);
            Assert.Equal(42, pager.Records);
            // texts[3] is the pager's count query and texts[4] its page query.
            Assert.Contains("where 序号 between 11 and 20", texts[4]);
        }
    }
}
