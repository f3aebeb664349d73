/*
 * Exercises the StockError data access class against a scripted SQL server. Each test registers
 * procedures and queries by a text fragment with canned answers, calls the class, and then checks
 * both the returned values and the recorded requests by position. The first test covers inserting
 * vouchers and lines, and the existence and count checks. The second covers how Search,
 * SearchDetail and SumDetail build their WHERE clauses and parameters from optional criteria.
 */
using System;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class StockErrorTests : StandInTest
    {
        public StockErrorTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void VouchersAndLinesAreAddedCheckedAndCounted()
        {
            // The insert procedure answers with SY01 in its output parameter, which Add is
            // expected to return as the new voucher id.
            Server.Procedure("ProcStockErrorInsertEx", "@HouseCode varchar(20), @Maker varchar(20), @ByPeople varchar(20), @Remark nvarchar(200), @StockErrorID varchar(20) output", c => new Answer { Outputs = { ["@StockErrorID"] = "SY01" } });
            // @Result is declared eighth, between @Remark and @TypeNo, and the later parameter
            // checks skip it by position, so the declared order matters.
            Server.Procedure("ProcStockErrorDetailInsertEx", "@StockErrorID varchar(20), @ProductCode varchar(20), @ProductName nvarchar(100), @Unit nvarchar(10), @Size nvarchar(20), @Amount int, @Remark nvarchar(200), @Result bit output, @TypeNo int, @Reason varchar(10), @RedStockErrorNo varchar(20)", c => new Answer { Outputs = { ["@Result"] = true } });
            Server.Query("WHERE e.StockErrorID=@StockErrorID", c => Answer.Rows(Data.Table("产品编码,类型", Data.Row("P1", "盘盈"))));
            // Only the id SY01 yields a row; any other id gets an empty table with the same
            // column, which is how CheckStockErrorIdExist tells the two apart.
            Server.Query("select * from StockError where StockErrorID=@StockErrorId", c => (string)c["@StockErrorId"] == "SY01" ? Data.One("StockErrorID", "SY01") : Answer.Rows(Data.Table("StockErrorID")));
            // A purchase line exists only for P1, and the assertions below expect
            // CheckProductExist to return false for P1 and true for the unmatched P9.
            Server.Query("SELECT pd.ProductCode FROM purchasedetail pd", c => (string)c["@ProductCode"] == "P1" ? Data.One("ProductCode", "P1") : Answer.Rows(Data.Table("ProductCode")));
            // Two distinct product codes come back whatever the ids, so both count methods are
            // expected to return the row count 2.
            Server.Query("SELECT DISTINCT ProductCode FROM dbo.StockErrorDetail", c => Answer.Rows(Data.Table("ProductCode", Data.Row("P1"), Data.Row("P2"))));

            var error = new StockError();
            Assert.Equal("SY01", error.Add("SZ", "maker", "by", "盘点"));
            Assert.True(error.AddDetail("SY01", "P1", "衬衫", "件", "L", 2, "多出", 1, "05", "HC01"));
            Assert.Equal("盘盈", error.GetDetailTable("SY01").Rows[0]["类型"]);
            // Taken right after GetDetailTable, the last request is the detail query, whose select
            // list must alias d.Size.
            Assert.Contains(",d.Size 尺寸,", Server.Requests.Last().Text);
            Assert.True(error.CheckStockErrorIdExist("SY01"));
            Assert.False(error.CheckStockErrorIdExist("SY02"));
            Assert.False(error.CheckProductExist("SZ", "P1"));
            Assert.True(error.CheckProductExist("SZ", "P9"));
            // The id list mixes quoted, unquoted and empty entries and a doubled quote; request 7
            // shows it becomes the three parameters SY01, SY02 and O'K, with the empty entry
            // dropped.
            Assert.Equal(2, error.GetCheckProfitCount("'SY01', SY02,,'O''K'"));
            Assert.Equal(2, error.GetCheckLossCount("SY03"));

            // Indexes follow call order: 0 is Add, 1 AddDetail, 2 GetDetailTable, 3 and 4 the id
            // checks, 5 and 6 the product checks, 7 the profit count and 8 the loss count.
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "SZ", "maker", "by", "盘点" }, r[0].Parameters.Take(4).Select(p => p.Value));
            Assert.Equal(new object[] { "SY01", "P1", "衬衫", "件", "L", 2, "多出" }, r[1].Parameters.Take(7).Select(p => p.Value));
            // Skip(8) passes over the @Result output at index 7 and checks the type, reason and
            // red voucher values.
            Assert.Equal(new object[] { 1, "05", "HC01" }, r[1].Parameters.Skip(8).Select(p => p.Value));
            Assert.Equal("SY01", r[2]["@StockErrorID"]);
            Assert.Equal(new object[] { "SZ", "P1" }, r[5].Parameters.Select(p => p.Value));
            // The profit count filters TypeNo=1 and the loss count TypeNo=0, and each id gets its
            // own numbered parameter.
            Assert.Contains("WHERE StockErrorID IN(@StockErrorID0,@StockErrorID1,@StockErrorID2) AND TypeNo=1", r[7].Text);
            Assert.Equal(new object[] { "SY01", "SY02", "O'K" }, r[7].Parameters.Select(p => p.Value));
            Assert.Contains("IN(@StockErrorID0) AND TypeNo=0", r[8].Text);
        }

        [Fact]
        public void SearchesFilterByTheGivenCriteriaAndSumsGroupByProduct()
        {
            Server.Query("from StockError s left join dbo.StockErrorDetail se", c => Data.One("单据编号", "SY01"));
            Server.Query("from StockErrorDetail d LEFT JOIN StockError s", c => Data.One("单据编号", "SY01"));
            Server.Query("sum(amount) 合计 from StockError s,StockErrorDetail d", c => Answer.Rows(Data.Table("产品编码,合计", Data.Row("P1", -3))));

            var error = new StockError();
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 2);
            // With a null voucher code, type 0, a house and a product, request 0 shows all of the
            // date range, house, type 0 and product subquery filters, with the parameters in that
            // order.
            Assert.Single(error.Search(null, begin, end, "SZ", 0, "P1").Rows);
            // With a voucher code given, request 1 shows only the code filter and a single
            // parameter, so the dates and other criteria are dropped.
            error.Search("SY01", begin, end, "SZ", 0, "P1");
            // Type 2 with a null house and product leaves only the two date filters and two
            // parameters.
            error.SearchDetail(null, begin, end, null, 2, null);
            error.SearchDetail(null, begin, end, "SZ", 1, "P1");
            // SumDetail groups by product code, and the scripted sum of -3 comes back unchanged in
            // the 合计 column.
            Assert.Equal(-3, error.SumDetail("SY01", begin, end, null, 2, null).Rows[0]["合计"]);
            error.SumDetail(null, begin, end, "SZ", 1, "P1");

            Request[] r = Server.Requests.ToArray();
            Assert.EndsWith("where s.Status=0   and datediff(d,s.Createtime,@BeginTime)<=0 and datediff(d,s.Createtime,@EndTime)>=0  and s.HouseCode=@HouseCode and (s.TypeNo=0 or se.TypeNo=0) and s.StockErrorID in (select StockErrorID from StockErrorDetail where ProductCode=@ProductCode)", r[0].Text);
            Assert.Equal(new object[] { begin, end, "SZ", "P1" }, r[0].Parameters.Select(p => p.Value));
            Assert.EndsWith("where s.Status=0   and s.StockErrorID=@VoucherCode", r[1].Text);
            Assert.Equal("SY01", r[1].Parameters.Single().Value);
            Assert.EndsWith("datediff(d,s.Createtime,@EndTime)>=0 ", r[2].Text);
            Assert.Equal(2, r[2].Parameters.Count);
            Assert.EndsWith("and s.HouseCode=@HouseCode and (s.TypeNo=1 or d.TypeNo=1) and d.ProductCode=@ProductCode ", r[3].Text);
            Assert.EndsWith("and s.StockErrorID=@VoucherCode group by ProductCode", r[4].Text);
            // The expected text is matched exactly, spacing included, so any whitespace change in
            // the built SQL fails this check.
            Assert.EndsWith("and s.HouseCode=@HouseCode and (d.TypeNo=1or s.TypeNo=1) and   ProductCode=@ProductCode  group by ProductCode", r[5].Text);
            Assert.Equal(new object[] { begin, end, "SZ", "P1" }, r[5].Parameters.Select(p => p.Value));
        }
    }
}
