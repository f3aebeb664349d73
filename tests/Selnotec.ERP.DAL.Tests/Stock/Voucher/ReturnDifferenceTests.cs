/*
 * Checks that ReturnDifference works out return differences in two session temporary tables and
 * then settles them, with every step run on one connection and transaction. The first test runs
 * the whole sequence in order, from creating the tables to dropping them, and checks each
 * statement's text and parameters. The second test covers the paged, export and detail report
 * procedures, including how the paging outputs are read when the procedure returns none.
 */
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class ReturnDifferenceTests : StandInTest
    {
        public ReturnDifferenceTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void DifferencesAreWorkedOutInTemporaryTablesOfOneUnitAndSettled()
        {
            // Statements are matched by text fragment, so each fragment here stands for one
            // statement the sequence sends, and each is answered with one affected row.
            foreach (string fragment in new[] { "CREATE TABLE [#chengdan", "set qty=qty+", "drop table[#chengdan", "delete from ReturnDifference where ReturnCode=@ReturnCode and Status=0", "insert into ReturnDifference(", "update ReturnDifference set status=-1", "update ReturnDifference set status=1 where status=0", "JOIN ReturnDifference rd ON rbd.ReturnsCode = rd.ReturnCode" })
            {
                Server.Query(fragment, c => Answer.Affected(1));
            }

            var difference = new ReturnDifference();
            // Tables whose names start with # live only in the SQL Server session that created
            // them, so every call from CreatTable to GcTable has to run on this unit of work's
            // single connection.
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                difference.CreatTable();
                // This sends a single request that adds 5 to qty for the product and ends with an
                // insert of the same values. Quantity, price and type are written into the text,
                // while the product code is bound as @ProductCode.
                difference.InsertTmp1("P1", 5, 10.5m, 1);
                difference.InsertTmp2("P1", 3, 10.5m, 1);
                // AddDifference sends two requests: a delete of this return's status 0 rows, then
                // an insert of the join of both temporary tables. The type argument 2 appears as a
                // literal in the insert's select list.
                difference.AddDifference("TH1", 2);
                difference.ClearDiff("TH0");
                difference.SetDifferenceComplete("TH1");
                difference.SetDifferenceCompleteByBatchNo("PC1");
                // The drops come last because the difference insert still reads both temporary
                // tables.
                difference.GcTable();
                uow.Complete();
            }

            Request[] r = Server.Requests.ToArray();
            // Eleven requests: 2 creates, 2 temporary-table writes, 2 for AddDifference, 1 each
            // for ClearDiff, SetDifferenceComplete and SetDifferenceCompleteByBatchNo, and 2
            // drops.
            Assert.Equal(11, r.Length);
            Assert.All(r, x => Assert.Equal(r[0].TransactionId, x.TransactionId));
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
            Assert.StartsWith("CREATE TABLE [#chengdan-a](", r[0].Text);
            Assert.StartsWith("CREATE TABLE [#chengdan-b](", r[1].Text);
            Assert.StartsWith("Update [#chengdan-a] set qty=qty+5 where ProductCode=@ProductCode", r[2].Text);
            Assert.EndsWith("values(@ProductCode,5,10.5,1)", r[2].Text);
            Assert.StartsWith("Update [#chengdan-b] set qty=qty+3", r[3].Text);
            Assert.Equal("P1", r[3]["@ProductCode"]);
            Assert.Equal("TH1", r[4]["@ReturnCode"]);
            Assert.StartsWith("insert into ReturnDifference(ReturnCode,ReturnType,ProductCode,Qty,Price,Type,Status) (select @ReturnCode,2,ProductCode,amount,Price,Type,Status=0 from", r[5].Text);
            Assert.Contains("[#chengdan-b] c2 ON c.productcode = c2.productcode", r[5].Text);
            // ClearDiff is expected to write the return code into the statement text between
            // quotes, with no parameter.
            Assert.Equal("update ReturnDifference set status=-1 where ReturnCode='TH0'", r[6].Text);
            Assert.Equal("TH1", r[7]["@ReturnCode"]);
            Assert.Equal("PC1", r[8]["@BatchNo"]);
            Assert.Equal(new[] { "drop table[#chengdan-a]", "drop table[#chengdan-b]" }, new[] { r[9].Text, r[10].Text });
        }

        [Fact]
        public void ReportsPageExportAndDetailTheDifferences()
        {
            // Only page 1 gets rows and output values. Any other page gets an answer with no
            // outputs, which tests how the out parameters are read when they are unset.
            Server.Procedure("ProcReturnInCallDiffQuery", "@Condition nvarchar(2000), @ConditionEx nvarchar(2000), @PageSize int, @PageNo int, @Records int output, @Pages int output",
                c => (int)c["@PageNo"] == 1 ? new Answer { Tables = { Data.Table("ReturnCode", Data.Row("TH1")) }, Outputs = { ["@Records"] = 8, ["@Pages"] = 1 } } : Answer.Empty);
            Server.Procedure("ProcReturnInCallDiffQueryExport", "@Condition nvarchar(2000), @ConditionEx nvarchar(2000)", c => Data.One("ReturnCode", "TH1"));
            Server.Procedure("ProcReturnInCallDiffQueryDetail", "@ReturnsCode varchar(20), @AcceptCode varchar(20)", c => Data.One("ProductCode", "P1"));

            var difference = new ReturnDifference();
            Assert.Single(difference.PagingByCondition("a=1", "b=2", 20, 1, out int records, out int pages).Tables[0].Rows);
            Assert.Equal(new[] { 8, 1 }, new[] { records, pages });
            difference.PagingByCondition("a=1", "b=2", 20, 2, out records, out pages);
            // With no output values returned, records and pages both come back as 0 instead of
            // keeping page 1's 8 and 1.
            Assert.Equal(new[] { 0, 0 }, new[] { records, pages });
            Assert.Single(difference.ExportByCondition("a=1", "b=2").Tables[0].Rows);
            Assert.Equal("P1", difference.GetReturnDetail("TH1", "SL1").Tables[0].Rows[0][0]);

            Request[] r = Server.Requests.ToArray();
            // PagingByCondition binds the condition, the extra condition, the page size and the
            // page number in this order. The two output parameters follow and are not checked.
            Assert.Equal(new object[] { "a=1", "b=2", 20, 1 }, r[0].Parameters.Take(4).Select(p => p.Value));
            Assert.Equal(new object[] { "a=1", "b=2" }, r[2].Parameters.Select(p => p.Value));
            // The detail procedure gets the return code first and the accept code second, as
            // passed to GetReturnDetail.
            Assert.Equal(new object[] { "TH1", "SL1" }, r[3].Parameters.Select(p => p.Value));
        }
    }
}
