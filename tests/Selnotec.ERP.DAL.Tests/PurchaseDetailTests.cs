/*
 * Exercises the PurchaseDetail DAL against a scripted SQL Server. Each test first registers
 * answers, keyed by procedure name or by a fragment of the SQL text, then calls the DAL. It then
 * reads Server.Requests to check which commands went out, with which parameters and with what
 * transaction outcome. The Lines helper builds one DataTable that holds rows in every row state,
 * so the same data drives both the row-state-aware UpdateDataTable and the delete-then-reinsert
 * UpdatePurchaseDetail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SqlServerStandIn;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests
{
    /// <summary>
    /// Server and Data come from the StandInTest base, built from the xUnit fixture.
    /// Server.Requests holds only this test's calls, which is why the indexes in the assertions
    /// start at zero in every test.
    /// </summary>
    public class PurchaseDetailTests : StandInTest
    {
        public PurchaseDetailTests(StandInFixture fixture) : base(fixture) { }

        private const string InsertExParameters = "@PurchaseCode varchar(20), @ProductCode varchar(20), @ProductName nvarchar(100), @Unit nvarchar(10), @Size nvarchar(20), @Amount int, @UnitPrice decimal(18,2), @TaxRate int";

        /// <summary>
        /// Builds three rows and accepts them, then edits them so the table ends with one row in
        /// each state. Row 0 becomes Modified (P1 to P1X, amount 5 to 8), row 1 becomes Deleted,
        /// row 2 (P3) stays Unchanged, and a new P4 row is Added.
        /// </summary>
        private static DataTable Lines()
        {
            var table = Data.Table("PurchaseCode,ProductCode,ProductName,Unit,Size,Amount,UnitPrice,TaxRate",
                Data.Row("J1", "P1", "z5", "z1", "40", 5, 10m, 17),
                Data.Row("J1", "P2", "z4", "z1", "41", 6, 20m, 17),
                Data.Row("J1", "P3", "z3", "z1", "M", 7, 2m, 17));
            // Without AcceptChanges all three rows would still be Added, and UpdateDataTable would
            // insert every one of them instead of updating one and deleting another.
            table.AcceptChanges();
            // The Original version of this row keeps P1. UpdateDataTable keys its UPDATE on that
            // original code, while UpdatePurchaseDetail inserts the current P1X.
            table.Rows[0]["ProductCode"] = "P1X";
            table.Rows[0]["Amount"] = 8;
            // Deleting an accepted row leaves it in the collection marked Deleted, so Rows[2]
            // still addresses P3 afterwards.
            table.Rows[1].Delete();
            // Added after AcceptChanges, so this row is the only insert UpdateDataTable sends. Its
            // size L and tax rate 13 are asserted on that insert.
            table.Rows.Add("J1", "P4", "z2", "z6", "L", 9, 30m, 13);
            return table;
        }

        [Fact]
        public void WritesAndListsPurchaseLines()
        {
            // Procedures are registered by name with a declared parameter list, and plain SQL by a
            // fragment of its text. That is why several registrations below are only part of a
            // column list or a clause.
            Server.Procedure("ProcPurchaseDetailInsert", "@PurchaseCode varchar(20), @ProductCode varchar(20), @ProductName nvarchar(100), @Unit nvarchar(10), @Size nvarchar(20), @Amount int, @UnitPrice decimal(18,2), @TaxRate decimal(18,2)", Answer.Affected(1));
            Server.Procedure("ProcPurchaseDetailUpdateQuality", "@PurchaseCode varchar(20), @ProductCode varchar(20), @Quality int", Answer.Affected(1));
            Server.Query("update PurchaseDetail set Unrepaired=@Unrepaired,Quality=@Quality where PurchaseCode=@PurchaseCode and ProductCode=@ProductCode", Answer.Affected(1));
            Server.Procedure("ProcPurchaseDetailUpdate", "@PurchaseCode varchar(20), @ProductCode varchar(20), @Amount int, @UnitPrice decimal(18,2), @TaxRate decimal(18,2)", Answer.Affected(1));
            // Every read answers one row whose V column holds a distinct letter, so each First()
            // assertion below proves which statement the method sent.
            Server.Query("UnitPrice*Amount as  TotalPrice", Data.One("V", "A"));
            // ListByPurchaseCodes expands its list into numbered parameters: two codes give
            // @PurchaseCode0 and @PurchaseCode1.
            Server.Query("WHERE pd.PurchaseCode in (@PurchaseCode0,@PurchaseCode1)", Data.One("V", "B"));
            Server.Query("sum(s.Useable) Useable", Data.One("V", "C"));
            Server.Query("SELECT d.*,QualityPos", Data.One("V", "D"));
            Server.Procedure("ProcPurchaseDetailSelectByPurchaseCode", "@PurchaseCode varchar(20)", Data.One("V", "E"));
            Server.Query("from PurchaseDetail d,View_zxjStorageResult v", Data.One("V", "F"));
            Server.Procedure("ProcPurchaseDetailSendMail", "@BeginTime datetime, @EndTime datetime", Data.One("V", "G"));
            Server.Procedure("ProcPurchaseDetailGetPurchaseByProductBarCode", "", Data.One("V", "H"));
            Server.Procedure("ProcPurchaseDetailGetPurchaseByProductCode", "", Data.One("V", "I"));
            Server.Procedure("ProcPurchaseDetailGetPrintTableForMulti", "", Data.One("V", "J"));
            Server.Procedure("ProcPurchaseDetailPlusGetPrintTableForMulti", "", Data.One("V", "K"));
            // These three plain statements are what UpdateDataTable sends for the Modified, Added
            // and Deleted rows of Lines().
            Server.Query("UPDATE PurchaseDetail SET Amount=@Amount,UnitPrice=@UnitPrice,TaxRate=@TaxRate WHERE PurchaseCode=@PurchaseCode AND ProductCode=@ProductCode", Answer.Affected(1));
            Server.Query("INSERT INTO PurchaseDetail(PurchaseCode,ProductCode,ProductName,Unit,", Answer.Affected(1));
            Server.Query("delete from PurchaseDetail WHERE PurchaseCode=@PurchaseCode AND ProductCode=@ProductCode", Answer.Affected(1));

            var dal = new PurchaseDetail();
            // day and the day after serve as the start and end of the ranged calls. The end value
            // is later checked as @endDate.
            var day = new DateTime(2012, 8, 1);
            // The unit price 10.5m is asserted unchanged on @UnitPrice, showing the decimal is
            // sent without rounding.
            dal.Add("J1", "P1", "z5", "z1", "40", 5, 10.5m, 17m);
            dal.UpdateQuality("J1", "P1", 4);
            dal.UpdateQualityAndUnrepaired("J1", "P1", 4, 1);
            dal.Edit("J1", "P1", 6, 11m, 13m);
            Assert.Equal("A", dal.ListByPurchaseCode("J1").First());
            Assert.Equal("B", dal.ListByPurchaseCodes(new List<string> { "J1", "J2" }).First());
            Assert.Equal("C", dal.ListStorageByPurchaseCode("J1").First());
            Assert.Equal("D", dal.ListByPurchaseCodeWithPos("J1").First());
            // ReadByPurchaseCode hands back a reader rather than a list, and the using block
            // disposes it before the next call.
            using (var reader = dal.ReadByPurchaseCode("J1"))
            {
                Assert.True(reader.Read());
                Assert.Equal("E", reader[0]);
            }
            Assert.Equal("F", dal.ListByPurchaseIDWith3Stock("J1").First());
            Assert.Equal("G", dal.SendPurchaseDetail(day, day.AddDays(1)).First());
            // These four calls share one unit of work that is disposed without Complete. Only
            // their returned rows are checked.
            using (Data.UnitOfWork())
            {
                Assert.Equal("H", dal.GetPurchasesByProductBarCode("690", "H").First());
                Assert.Equal("I", dal.GetPurchasesByProductCode("P1", "H").First());
                Assert.Equal("J", dal.ListByPurchaseCodeForMulti("J1").First());
                // The overload that takes dates goes to
                // ProcPurchaseDetailPlusGetPrintTableForMulti, whose @endDate is asserted below.
                Assert.Equal("K", dal.ListByPurchaseCodeForMulti("J1", day, day.AddDays(1)).First());
            }
            // Sends one UPDATE for P1, one DELETE for P2 and one INSERT for P4. The Unchanged P3
            // row sends nothing.
            dal.UpdateDataTable(Lines());

            // Single() throws if a matching command was sent zero times or more than once, so each
            // lookup also proves there was no repeat.
            var r = Server.Requests;
            var add = r.Single(q => q.Text == "ProcPurchaseDetailInsert");
            Assert.Equal("40", add["@Size"]);
            Assert.Equal(10.5m, add["@UnitPrice"]);
            Assert.Equal(17m, add["@TaxRate"]);
            Assert.Equal(4, r.Single(q => q.Text == "ProcPurchaseDetailUpdateQuality")["@Quality"]);
            var both = r.Single(q => q.Text.StartsWith("update PurchaseDetail set Unrepaired"));
            Assert.Equal(1, both["@Unrepaired"]);
            Assert.Equal(4, both["@Quality"]);
            Assert.Equal(13m, r.Single(q => q.Text == "ProcPurchaseDetailUpdate")["@TaxRate"]);
            Assert.Equal("J1", r.Single(q => q.Text.Contains("TotalPrice"))["@PurchaseCode"]);
            Assert.Equal("J2", r.Single(q => q.Text.Contains("pd.PurchaseCode in"))["@PurchaseCode1"]);
            Assert.Equal(day.AddDays(1), r.Single(q => q.Text == "ProcPurchaseDetailPlusGetPrintTableForMulti")["@endDate"]);
            // The UPDATE is keyed on the original P1, not the edited P1X. It carries the current
            // Amount 8 and the untouched TaxRate 17.
            var update = r.Single(q => q.Text.StartsWith("UPDATE PurchaseDetail SET"));
            Assert.Equal("P1", update["@ProductCode"]);
            Assert.Equal(new object[] { 8, 17m }, new[] { update["@Amount"], update["@TaxRate"] });
            // The deleted row is identified by its original ProductCode, P2.
            Assert.Equal("P2", r.Single(q => q.Text.StartsWith("delete from PurchaseDetail"))["@ProductCode"]);
            var insert = r.Single(q => q.Text.StartsWith("INSERT INTO PurchaseDetail"));
            Assert.Equal("P4", insert["@ProductCode"]);
            Assert.Equal(new object[] { "L", 13m }, new[] { insert["@Size"], insert["@TaxRate"] });
        }

        /// <summary>
        /// UpdatePurchaseDetail deletes every line of the purchase and then inserts each row that
        /// is not marked Deleted through ProcPurchaseDetailInsertEx, all in one transaction.
        /// </summary>
        [Fact]
        public void ReplacingLinesCommitsTogetherOrRollsBack()
        {
            Server.Query("DELETE FROM PurchaseDetail WHERE PurchaseCode = @PurchaseCode", Answer.Affected(3));
            // Only the P3 insert fails. A run that never reaches P3 therefore commits, and a run
            // that does reach it aborts.
            Server.Procedure("ProcPurchaseDetailInsertEx", InsertExParameters, call => (string)call["@ProductCode"] == "P3" ? Answer.Fail(547, "conflict") : Answer.Affected(1));

            var dal = new PurchaseDetail();
            var lines = Lines();
            // Marking P3 Deleted leaves only P1X and P4 to insert, so this first replacement
            // succeeds.
            lines.Rows[2].Delete();
            dal.UpdatePurchaseDetail("J1", lines);
            // Snapshot taken before the failing call, so the two runs can be checked separately.
            var replaced = Server.Requests.ToList();
            // A fresh table still holds P3 as Unchanged. Its insert hits the failure, and the
            // exception reaches the caller.
            Assert.ThrowsAny<Exception>(() => dal.UpdatePurchaseDetail("J1", Lines()));

            // The procedure is compared by name and the plain DELETE by its first six characters.
            // The order is one delete, then one insert per surviving row, in row order.
            Assert.Equal(new[] { "DELETE", "ProcPurchaseDetailInsertEx", "ProcPurchaseDetailInsertEx" }, replaced.Select(q => q.IsProcedure ? q.Text : q.Text.Substring(0, 6)));
            // Inserts use the current ProductCode, so the edited row goes in as P1X.
            Assert.Equal(new object[] { "P1X", "P4" }, replaced.Skip(1).Select(q => q["@ProductCode"]));
            Assert.Equal(13, replaced[2]["@TaxRate"]);
            Assert.All(replaced, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
            // The failed run sends the delete, P1X and P3, then stops before P4. All three of
            // those requests share the rollback, the delete included.
            var failed = Server.Requests.Skip(3).ToList();
            Assert.Equal(3, failed.Count);
            Assert.All(failed, q => Assert.Equal(TransactionOutcome.RolledBack, q.Outcome));
        }

        /// <summary>
        /// ListByCondition appends a clause only for each criterion that is supplied.
        /// ListByPurchaseCodes writes IN ('') for an empty list, so the query is still valid SQL.
        /// </summary>
        [Fact]
        public void StockSearchAddsOptionalFiltersAndAnEmptyCodeListStaysValid()
        {
            Server.Query("HouseAdmin, HouseCode", Data.One("V", "A"));
            Server.Query("WHERE pd.PurchaseCode in ('')", Data.One("V", "B"));

            var dal = new PurchaseDetail();
            var begin = new DateTime(2012, 1, 1);
            var end = new DateTime(2012, 1, 3);
            // Every criterion is set: a product code, the true flag that turns on the date range,
            // and a house code.
            Assert.Equal("A", dal.ListByCondition("P1", true, begin, end, "H1").First());
            // With a null code, false and an empty house, only the product clause remains.
            dal.ListByCondition(null, false, begin, end, "");
            Assert.Equal("B", dal.ListByPurchaseCodes(new List<string>()).First());

            var full = Server.Requests[0];
            // The double spaces come from the concatenation, so this pins the exact text the
            // method builds.
            Assert.EndsWith(" and ProductCode=@ProductCode  and   datediff(d,@BeginTime,StoreTime)>=0 and datediff(d,@EndTime,StoreTime)<=0  and Purchase.HouseCode=@HouseCode", full.Text);
            Assert.Equal(end, full["@EndTime"]);
            Assert.Equal("H1", full["@HouseCode"]);
            var bare = Server.Requests[1];
            Assert.EndsWith(" and ProductCode=@ProductCode", bare.Text);
            // A null product code is bound as an empty string.
            Assert.Equal("", bare["@ProductCode"]);
            // With the date and house filters off, only @ProductCode is bound, and the dates
            // passed in are not sent.
            Assert.Single(bare.Parameters);
            // The empty-list query binds nothing, because IN ('') is written into the text.
            Assert.Empty(Server.Requests[2].Parameters);
        }
    }
}
