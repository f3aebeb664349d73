/*
 * Drives one OutStock through add, cancel, search, paged search, stat and batch pick code, each
 * against a declared procedure. It then checks both what came back and what was sent. Output
 * parameters carry most results: the new form code, the record and page counts, the order and
 * product totals, and the pick code. Requests are read in call order, so indexes 0 to 5 match the
 * six calls from Add to GetBatchPickCode. Reordering the calls means reordering the checks.
 */
using System;
using System.Data;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class OutStockTests : StandInTest
    {
        public OutStockTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AnOutStockFormIsAddedCancelledSearchedPagedCountedAndPicked()
        {
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 2);
            DataTable forms = Data.Table("OutStockCode", Data.Row("OS001"));
            // Add's returned code comes from the @OutStockCode output, not from a row.
            Server.Procedure("ProcOutStockInsert2", "@HouseCode nvarchar(10), @OutType tinyint, @ExpressCompanyID int, @ExpressStationID int, @InputMan nvarchar(20), @OutStockCode nvarchar(20) output",
                call => new Answer { Outputs = { ["@OutStockCode"] = "OS001" } });
            Server.Procedure("ProcOutStockCancel", "@OutStockCode nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcOutStockSearch", "@Condition nvarchar(2000)", call => Answer.Rows(forms));
            // The paged search gets both a table and two outputs; 45 records at 20 per page round
            // up to the 3 pages answered here.
            Server.Procedure("ProcOutStockSearchEx", "@Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output, @Pages int output",
                call => new Answer { Tables = { forms }, Outputs = { ["@Records"] = 45, ["@Pages"] = 3 } });
            Server.Procedure("ProcOutStockStatOrdersAndProducts", "@HouseCode nvarchar(10), @BeginTime datetime, @EndTime datetime, @Orders int output, @Products int output",
                call => new Answer { Outputs = { ["@Orders"] = 12, ["@Products"] = 30 } });
            Server.Procedure("ProcBatchPickCodeGet", "@housecode nvarchar(10), @batchPickCode nvarchar(50) output", call => new Answer { Outputs = { ["@batchPickCode"] = "PK0101001" } });

            OutStock dal = new OutStock();
            string code = dal.Add("0101", 2, 3, 7, "inputer");
            dal.Cancel("OS001");
            DataSet found = dal.SearchOutStock("HouseCode='0101'");
            int records, pages, orders, products;
            DataSet page = dal.SearchByPage("HouseCode='0101'", 20, 2, out records, out pages);
            dal.StatOrdersAndProducts("0101", begin, end, out orders, out products);
            string pick = dal.GetBatchPickCode("0101");

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new[] { "OS001", "PK0101001" }, new[] { code, pick });
            Assert.Equal(new[] { 45, 3, 12, 30 }, new[] { records, pages, orders, products });
            Assert.Equal("OS001", found.Tables[0].Rows[0]["OutStockCode"]);
            Assert.Equal("OS001", page.Tables[0].Rows[0]["OutStockCode"]);
            // Only the first five parameters are compared because the sixth is the output. The out
            // type 2 must arrive as a byte to fit tinyint.
            Assert.Equal(new object[] { "0101", (byte)2, 3, 7, "inputer" }, requests[0].Parameters.Take(5).Select(p => p.Value));
            Assert.Equal("OS001", requests[1]["@OutStockCode"]);
            Assert.Equal("HouseCode='0101'", requests[2]["@Condition"]);
            Assert.Equal(new object[] { "HouseCode='0101'", 20, 2 }, requests[3].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(new object[] { "0101", begin, end }, requests[4].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal("0101", requests[5]["@housecode"]);
        }
    }
}
