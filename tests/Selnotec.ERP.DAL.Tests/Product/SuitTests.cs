/*
 * Checks the Suit data-access calls: adding, editing, toggling display, paging, viewing, listing
 * and the out-of-stock check. Each call hits a stubbed procedure, and output parameters are read
 * back through return values and out arguments. The recorded requests are then compared by name
 * and by parameter value.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Product;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class SuitTests : StandInTest
    {
        public SuitTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ASuitIsAddedEditedShownPagedViewedListedAndCheckedForStock()
        {
            // Insert and update share these five inputs. Insert adds an @Added output, which is
            // what Add returns.
            const string Columns = "@SuitCode varchar(20), @SuitName nvarchar(50), @VPrice decimal(18,2), @Price decimal(18,2), @BrandId int";
            Server.Procedure("ProcSuitInsert", Columns + ", @Added bit output", call => new Answer { Outputs = { ["@Added"] = true } });
            Server.Procedure("ProcSuitUpdate", Columns, call => Answer.Affected(1));
            Server.Procedure("ProcSuitUpdateShow", "@SuitCode varchar(20), @IsShow bit", call => Answer.Affected(1));
            // The paging stub returns one table plus @Records and @Pages outputs. PagingAll must
            // copy these into its out arguments, so 21 records and 3 pages are asserted later.
            Server.Procedure("ProcSuitPaging", "@PageSize int, @PageNo int, @Records int output, @Pages int output",
                call => new Answer { Tables = { Data.Table("SuitCode,SuitName", Data.Row("T01", "夏装")) }, Outputs = { ["@Records"] = 21, ["@Pages"] = 3 } });
            // The view stub echoes the requested SuitCode back, so the row read later reflects the
            // parameter that was actually sent.
            Server.Procedure("ProcSuitView", "@SuitCode varchar(20)", call => Answer.Rows(Data.Table("SuitCode,SuitName", Data.Row(call["@SuitCode"], "夏装"))));
            Server.Procedure("ProcSuitList", "", call => Answer.Rows(Data.Table("SuitCode", Data.Row("T01"), Data.Row("T02"))));
            // Both outputs feed SuitIsOOS: @IsOOS becomes its return value and @Message becomes
            // its out argument.
            Server.Procedure("ProcSuitIsOOS", "@HouseCode varchar(10), @SuitCode varchar(20), @Num int, @IsOOS bit output, @Message nvarchar(200) output",
                call => new Answer { Outputs = { ["@IsOOS"] = true, ["@Message"] = "T01-M 缺货" } });

            Suit suit = new Suit();
            Assert.True(suit.Add("T01", "夏装", 199m, 299.5m, 3));
            suit.Edit("T01", "夏装套", 189m, 289m, 3);
            suit.UpdateShow("T01", true);
            int records, pages;
            DataSet page = suit.PagingAll(10, 2, out records, out pages);
            // View hands back an open SqlDataReader that the caller owns, so it is read and
            // disposed inside the using block before the next call.
            using (SqlDataReader reader = suit.View("T01"))
            {
                Assert.True(reader.Read());
                Assert.Equal("夏装", reader["SuitName"]);
            }
            DataSet all = suit.ListAll();
            string message;
            Assert.True(suit.SuitIsOOS("BJ", "T01", 2, out message));

            Assert.Equal("T01", page.Tables[0].Rows[0]["SuitCode"]);
            Assert.Equal(new[] { 21, 3 }, new[] { records, pages });
            Assert.Equal(2, all.Tables[0].Rows.Count);
            Assert.Equal("T01-M 缺货", message);
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new[] { "ProcSuitInsert", "ProcSuitUpdate", "ProcSuitUpdateShow", "ProcSuitPaging", "ProcSuitView", "ProcSuitList", "ProcSuitIsOOS" }, requests.Select(r => r.Text));
            // Take(5) leaves out the trailing @Added output and compares only the inputs.
            Assert.Equal(new object[] { "T01", "夏装", 199m, 299.5m, 3 }, requests[0].Parameters.Take(5).Select(p => p.Value));
            Assert.Equal("夏装套", requests[1]["@SuitName"]);
            Assert.Equal(true, requests[2]["@IsShow"]);
            Assert.Equal(new object[] { 10, 2 }, new[] { requests[3]["@PageSize"], requests[3]["@PageNo"] });
            // Only the three inputs are compared; the two outputs that follow are left out.
            Assert.Equal(new object[] { "BJ", "T01", 2 }, requests[6].Parameters.Take(3).Select(p => p.Value));
        }
    }
}
