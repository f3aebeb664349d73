/*
 * Checks two kinds of SCReport mapping. One test builds a single stock-lack row with a distinct
 * value in every column and reads it back through GetStockLackReport, so each field shows which
 * column it came from. The other test scripts the courier report procedures to echo their own name
 * into the @Path output, so each returned path shows which procedure a method called. Assertions
 * read Server.Requests by position, so the order of the calls matters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Report;
using Selnotec.ERP.Model.Report;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Report
{
    public class SCReportTests : StandInTest
    {
        /// <summary>
        /// Declaration shared by the courier procedures: five period starts, an end time and a
        /// condition, in the order the methods pass them. The trailing comma and space let each
        /// procedure append its own extra parameters.
        /// </summary>
        private const string Periods = "@DayBegin datetime, @WeekBegin datetime, @MonthBegin datetime, @QuarterBegin datetime, @YearBegin datetime, @EndTime datetime, @Condition nvarchar(500), ";

        public SCReportTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheStockLackReportOfADayIsMappedFromItsRow()
        {
            List<string> columns = new List<string>();
            List<object> values = new List<object>();
            // n runs across every column, so each value is unique. In the first group the product
            // count is 100. The first place gets count 1 and ratio 0.02, then come 3/0.04 and
            // 5/0.06. The last place adds no text, so its columns are the group totals 7 and 0.08.
            int n = 0;
            foreach (string group in new[] { "全部在销产品", "全部热销产品", "上架热销产品" })
            {
                columns.Add(group + "品种");
                values.Add(100 + n++);
                foreach (string place in new[] { "北京", "上海", "广州", "" })
                {
                    columns.Add(group + place + "缺货品种");
                    values.Add(n++);
                    columns.Add(group + place + "缺货比例");
                    values.Add(n++ / 100m);
                }
            }
            foreach (string name in new[] { "被迫下架品种", "被迫下架比例", "调拨在途品种", "调拨在途品种比例", "调拨在途件数", "调拨在途件数比例", "三地均有货品种", "三地不均衡品种", "三地不均衡比例" })
            {
                columns.Add(name);
                values.Add(name.EndsWith("比例") ? (object)(n++ / 100m) : n++);
            }
            DataTable row = new DataTable();
            // Each column takes the type of its value, so ratio columns hold decimal and count
            // columns hold int. IndexOf finds the right value because every column name is unique.
            columns.ForEach(c => row.Columns.Add(c, values[columns.IndexOf(c)].GetType()));
            row.Rows.Add(values.ToArray());
            Server.Query("select * from stockLack where 日期='2026-12-01'", call => Answer.Rows(row));
            // Clone copies only the schema, so the second day gets the right columns but no rows,
            // and the final assertion expects null for that day.
            Server.Query("select * from stockLack where 日期='2026-12-02'", call => Answer.Rows(row.Clone()));

            StockLackReportInfo info = new SCReport().GetStockLackReport(new DateTime(2026, 12, 1));

            Assert.Equal(100, info.AllProductsLack.Products);
            Assert.Equal(1, info.AllProductsLack.BJLack.Number);
            // Percentages are compared as the decimal formatted with "p" under the current
            // culture, not as numbers.
            Assert.Equal((0.02m).ToString("p"), info.AllProductsLack.BJLack.Percentage);
            Assert.Equal(7, info.AllProductsLack.TotalLack.Number);
            // Later fields are looked up by column name in the built lists rather than by
            // hand-computed numbers.
            Assert.Equal(values[columns.IndexOf("上架热销产品广州缺货品种")], info.HotOnSaleProductsLack.GZLack.Number);
            Assert.Equal(values[columns.IndexOf("被迫下架品种")], info.OffSales.Number);
            Assert.Equal(((decimal)values[columns.IndexOf("调拨在途件数比例")]).ToString("p"), info.OnRedeployAmount.Percentage);
            Assert.Equal(values[columns.IndexOf("三地均有货品种")], info.ThreeAllInStock);
            Assert.Equal(values[columns.IndexOf("三地不均衡品种")], info.ThreeUnbalance.Number);
            Assert.Null(new SCReport().GetStockLackReport(new DateTime(2026, 12, 2)));
        }

        [Fact]
        public void CourierReportsReturnTheFilePathTheirProcedureWrote()
        {
            string[] names = { "ZxjExpressReportAnQi", "ZxjExpressReportJuShou", "ZxjExpressReportTouShu", "ZxjExpressReportZhiLiu", "ZxjExpressReportZiXun", "ZxjExpressReportZongDe" };
            foreach (string name in names)
            {
                // Each handler puts call.Text, the name of the called procedure, into @Path. The
                // six returned paths therefore prove that each method reached its own procedure.
                Server.Procedure(name, Periods + "@Path nvarchar(200) output", call => new Answer { Outputs = { ["@Path"] = "/reports/" + call.Text + ".csv" } });
            }
            // The Kuan variant takes an extra @ExpressID and echoes it into the path, so passing 3
            // gives "/reports/kuan3.csv".
            Server.Procedure("ZxjExpressReportKuanEx", Periods + "@ExpressID int, @Path nvarchar(200) output", call => new Answer { Outputs = { ["@Path"] = "/reports/kuan" + call["@ExpressID"] + ".csv" } });
            Server.Query("from fororder_log", call => Answer.Rows(Data.Table("产品编码,缺货件数", Data.Row("A100", 3))));
            // Day, week, month, quarter and year starts plus the end, in the order Periods
            // declares them.
            DateTime d = new DateTime(2026, 12, 7), w = new DateTime(2026, 12, 1), m = new DateTime(2026, 12, 1), q = new DateTime(2026, 10, 1), y = new DateTime(2026, 1, 1), end = new DateTime(2026, 12, 8);

            SCReport report = new SCReport();
            string[] paths =
            {
                report.GetExpressReportAnQi(d, w, m, q, y, end, "BJ"), report.GetExpressReportJuShou(d, w, m, q, y, end, "BJ"), report.GetExpressReportTouShu(d, w, m, q, y, end, "BJ"),
                report.GetExpressReportZhiLiu(d, w, m, q, y, end, "BJ"), report.GetExpressReportZiXun(d, w, m, q, y, end, "BJ"), report.GetExpressReportZongDe(d, w, m, q, y, end, "BJ")
            };
            Assert.Equal(names.Select(n => "/reports/" + n + ".csv"), paths);
            Assert.Equal("/reports/kuan3.csv", report.GetExpressReportKuan(d, w, m, q, y, end, "BJ", 3));
            Assert.Equal(3, report.QueryWebLostOrders(new DateTime(2026, 12, 1)).Rows[0]["缺货件数"]);

            // The first request, the AnQi call, must send the six dates and the condition as its
            // first seven parameters, in declared order.
            Assert.Equal(new object[] { d, w, m, q, y, end, "BJ" }, Server.Requests[0].Parameters.Take(7).Select(p => p.Value));
            // Requests 0 to 5 are the six courier calls and request 6 is Kuan, so request 7 is
            // QueryWebLostOrders. Its date is written into the SQL text as a literal rather than
            // bound as a parameter.
            Assert.Contains("set @t = '2026-12-01'", Server.Requests[7].Text);
        }
    }
}
