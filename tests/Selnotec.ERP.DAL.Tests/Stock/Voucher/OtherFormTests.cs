using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;
    using Selnotec.ERP.Model.Stock.Voucher;

    /// <summary>
    /// Server and Data come from the StandInTest base through the shared fixture, and every request
    /// a test causes is recorded in Server.Requests in the order it was sent.
    /// </summary>
    public class OtherFormTests : StandInTest
    {
        /// <summary>
        /// This is the parameter declaration shared by every procedure whose first or only argument
        /// is the voucher code. It is concatenated in front of the remaining parameters.
        /// </summary>
        private const string Code = "@OtherCode varchar(20)";

        public OtherFormTests(StandInFixture fixture) : base(fixture) { }

        private void DeclareCreate(object code, int lineResult, int executeResult)
        {
            // @OtherCode is declared first and as output, so tests skip the first parameter when
            // they compare the header's input values.
            Server.Procedure("ProcOtherFormInsert", "@OtherCode varchar(20) output, @TypeID int, @Maker varchar(20), @TargetName nvarchar(50), @TargetPhone varchar(20), @TargetAddress nvarchar(200), @TargetPostalCode varchar(10), @Price decimal(18,2), @HouseCode varchar(20), @TargetHouseCode varchar(20), @Remark nvarchar(200), @ReasonID int, @RelateCode varchar(20), @SupplierID int", c => new Answer { Outputs = { ["@OtherCode"] = code } });
            // Because P1 always gets 1, a failing lineResult shows up on the third request, after
            // the header and the P1 line.
            Server.Procedure("ProcOtherDetailInsert", Code + ", @ProductCode varchar(20), @Amount int, @Price decimal(18,2), @ReasonID int, @HouseCode varchar(20), @Result int output", c => new Answer { Outputs = { ["@Result"] = (string)c["@ProductCode"] == "P2" ? lineResult : 1 } });
            Server.Procedure("ProcOtherFormAduit", Code + ", @Aduiter varchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcOtherFormExecute", Code + ", @Executer varchar(20), @Result int output", c => new Answer { Outputs = { ["@Result"] = executeResult } });
        }

        /// <summary>
        /// The line order matters: P1 sits at index 0 and P2 at index 1, and the assertions below
        /// index requests and details on that order.
        /// </summary>
        private static OtherVoucher Voucher()
        {
            return new OtherVoucher
            {
                TypeID = 3, Inputer = "maker", TargetName = "张三", TargetPhone = "123", TargetAddress = "深圳", TargetPostalCode = "518000", Price = 10.5m,
                HouseCode = "SZ", TargetHouseCode = "BJ", Remark = "其他", ReasonID = 2, RelateCode = "R1", SupplierID = 9,
                DetailList = new List<OtherDetail> { new OtherDetail { ProductCode = "P1", Amount = 2, Price = 5m, ReasonID = 2 }, new OtherDetail { ProductCode = "P2", Amount = 1, Price = 0.5m, ReasonID = 2 } },
            };
        }

        [Fact]
        public void CreateStoresAuditsAndExecutesAVoucherInOneCommittedTransaction()
        {
            // Every step succeeds here: the header gives QT01, both lines give 1, and execute
            // gives 1.
            DeclareCreate("QT01", 1, 1);

            OtherVoucher voucher = Voucher();
            Assert.Equal(1, new OtherForm().Create(voucher));

            Request[] r = Server.Requests.ToArray();
            // The header goes first, then one detail insert per line in list order, then the
            // audit, then the execute.
            Assert.Equal(new[] { "ProcOtherFormInsert", "ProcOtherDetailInsert", "ProcOtherDetailInsert", "ProcOtherFormAduit", "ProcOtherFormExecute" }, r.Select(x => x.Text));
            // Skip(1) drops the @OtherCode output, which leaves the 13 inputs in their declared
            // order. Inputer feeds @Maker.
            Assert.Equal(new object[] { 3, "maker", "张三", "123", "深圳", "518000", 10.5m, "SZ", "BJ", "其他", 2, "R1", 9 }, r[0].Parameters.Skip(1).Select(p => p.Value));
            // The second line carries the code returned by the header insert, its own fields, and
            // the voucher's HouseCode rather than a per-line value.
            Assert.Equal(new object[] { "QT01", "P2", 1, 0.5m, 2, "SZ" }, r[2].Parameters.Take(6).Select(p => p.Value));
            // Execute is sent the new code with the voucher's Inputer as the executer.
            Assert.Equal(new object[] { "QT01", "maker" }, r[4].Parameters.Take(2).Select(p => p.Value));
            // Create writes the returned code back into the details, as index 1 shows.
            Assert.Equal("QT01", voucher.DetailList[1].VoucherID);
            Assert.NotEqual(0, r[0].TransactionId);
            Assert.All(r, x => Assert.Equal(r[0].TransactionId, x.TransactionId));
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }

        [Fact]
        public void CreateRollsBackOnAFailedStepAndPassesItsCodeOn()
        {
            // The P2 insert returns -3, so Create stops after three requests (header, P1, P2),
            // rolls them back and returns -3 unchanged.
            DeclareCreate("QT01", -3, 1);
            Assert.Equal(-3, new OtherForm().Create(Voucher()));
            Assert.Equal(3, Server.Requests.Count);
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));

            Server.Clear();
            // When execute returns -5, all five requests have run, and they are still rolled back,
            // with -5 returned.
            DeclareCreate("QT01", 1, -5);
            Assert.Equal(-5, new OtherForm().Create(Voucher()));
            Assert.Equal(5, Server.Requests.Count);
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));

            Server.Clear();
            // A header that gives back "0" as the code makes Create return 0 after that single
            // request.
            DeclareCreate("0", 1, 1);
            Assert.Equal(0, new OtherForm().Create(Voucher()));
            Assert.Single(Server.Requests);

            Server.Clear();
            DeclareCreate("QT01", 1, 1);
            // Declaring the audit procedure again replaces its answer with SQL error 547. Create
            // then returns 0 rather than throwing, and the transaction ends rolled back.
            Server.Procedure("ProcOtherFormAduit", Code + ", @Aduiter varchar(20)", c => Answer.Fail(547, "conflict"));
            Assert.Equal(0, new OtherForm().Create(Voucher()));
            Assert.Equal(TransactionOutcome.RolledBack, Server.Requests.Last().Outcome);

            Server.Clear();
            // A voucher with an empty DetailList gives -6 before any request reaches the server.
            Assert.Equal(-6, new OtherForm().Create(new OtherVoucher { DetailList = new List<OtherDetail>() }));
            Assert.Empty(Server.Requests);
        }

        [Fact]
        public void ViewMapsTheVoucherAndTurnsNullsIntoDefaults()
        {
            // Data.Table takes comma-separated column names followed by rows whose values are in
            // the same order.
            DataTable table = Data.Table("OtherCode,TypeID,TypeName,Maker,MakerName,MakeTime,Aduiter,AduiterName,AduitTime,Executer,ExecuterName,ExecutTime,TargetName,TargetPhone,TargetAddress,TargetPostalCode,Price,HouseCode,TargetHouseCode,IsValid,Remark,ReasonID,RelateCode",
                Data.Row("QT01", 3, "报损", "E1", "甲", new DateTime(2026, 12, 1), "E2", "乙", new DateTime(2026, 12, 2), "E3", "丙", new DateTime(2026, 12, 3), "张三", "123", "深圳", "518000", 10.5m, "SZ", "BJ", true, "其他", 2, "R1"));
            // Clone copies the columns but not the rows. The QT02 row keeps code, type, maker and
            // house, and leaves every optional column null.
            DataTable nulls = table.Clone();
            nulls.Rows.Add("QT02", 3, "报损", "E1", "甲", null, null, null, null, null, null, null, null, null, null, null, 0m, "SZ", null, false, null, null, null);
            // The procedure returns one table or the other depending on the @OtherCode it
            // receives.
            Server.Procedure("ProcOtherFormView", Code, c => Answer.Rows((string)c["@OtherCode"] == "QT01" ? table : nulls));

            OtherVoucher full = new OtherForm().View("QT01");
            OtherVoucher empty = new OtherForm().View("QT02");

            // The columns map by position onto the properties. Maker, MakerName and MakeTime land
            // in Inputer, InputerName and InputTime.
            Assert.Equal(new object[] { "QT01", 3, "报损", "E1", "甲", "E2", "乙", "E3", "丙", "张三", "123", "深圳", "518000", 10.5m, "SZ", "BJ", true, "其他", 2, "R1" },
                new object[] { full.Code, full.TypeID, full.TypeName, full.Inputer, full.InputerName, full.Aduiter, full.AduiterName, full.Executer, full.ExecuterName, full.TargetName, full.TargetPhone, full.TargetAddress, full.TargetPostalCode, full.Price, full.HouseCode, full.TargetHouseCode, full.IsValid, full.Remark, full.ReasonID, full.RelateCode });
            Assert.Equal(new[] { new DateTime(2026, 12, 1), new DateTime(2026, 12, 2), new DateTime(2026, 12, 3) }, new[] { full.InputTime, full.AduitTime, full.ExecutTime });
            // Null date columns come back as DateTime.MinValue instead of failing the cast.
            Assert.Equal(new[] { DateTime.MinValue, DateTime.MinValue, DateTime.MinValue }, new[] { empty.InputTime, empty.AduitTime, empty.ExecutTime });
            // Null text columns become "" and a null ReasonID becomes 0.
            Assert.Equal(new object[] { "", "", "", "", "", "", "", "", 0, "" }, new object[] { empty.Aduiter, empty.AduiterName, empty.Executer, empty.ExecuterName, empty.TargetName, empty.TargetPhone, empty.TargetAddress, empty.Remark, empty.ReasonID, empty.RelateCode });
            Assert.Equal("", empty.TargetHouseCode);
        }

        [Fact]
        public void SingleStepsAndListsGoThroughTheirProcedures()
        {
            // DeclareCreate is reused here only to supply the audit and execute procedures that
            // Aduit and Execute call on their own.
            DeclareCreate("QT01", 1, 1);
            // One single-row table serves every listing answer, because only row counts are
            // checked.
            DataTable one = Data.Table("X", Data.Row(1));
            Server.Procedure("ProcOtherFormCancel", Code, c => Answer.Affected(1));
            Server.Procedure("ProcOtherTypeGetByHouseCode", "@HouseCode varchar(20)", c => Answer.Rows(one));
            // Paging returns the table, and also hands the @Records and @Pages outputs (11 and 2)
            // to its out parameters.
            Server.Procedure("ProcOtherFormPaging", "@Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output, @Pages int output", c => new Answer { Tables = { one }, Outputs = { ["@Records"] = 11, ["@Pages"] = 2 } });
            Server.Procedure("ProcOtherDetailSelectByOtherCode", Code, c => Answer.Rows(one));
            Server.Procedure("ProcOtherDetailPrintByOtherCode", Code, c => Answer.Rows(one));

            var form = new OtherForm();
            form.Cancel("QT01");
            Assert.Single(form.GetOtherTpyeByHouseCode("SZ").Tables[0].Rows);
            Assert.Single(form.Paging("where 1=1", 10, 1, out int records, out int pages).Tables[0].Rows);
            Assert.Equal(new[] { 11, 2 }, new[] { records, pages });
            form.Aduit("QT01", "boss");
            Assert.Equal(1, form.Execute("QT01", "keeper"));
            Assert.Single(form.GetDetail("QT01").Tables[0].Rows);
            Assert.Single(form.GetPrintDetail("QT01").Tables[0].Rows);

            // The requests arrive in call order: 0 Cancel, 1 types by house, 2 paging, 3 audit, 4
            // execute, then detail and print.
            Request[] r = Server.Requests.ToArray();
            Assert.Equal("QT01", r[0]["@OtherCode"]);
            Assert.Equal("SZ", r[1]["@HouseCode"]);
            Assert.Equal(new object[] { "where 1=1", 10, 1 }, r[2].Parameters.Take(3).Select(p => p.Value));
            // The audit sends exactly two values, the code and the auditor.
            Assert.Equal(new object[] { "QT01", "boss" }, r[3].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "QT01", "keeper" }, r[4].Parameters.Take(2).Select(p => p.Value));
            // Execute called on its own runs outside any transaction, unlike the same step inside
            // Create.
            Assert.Equal(0L, r[4].TransactionId);
        }

        [Fact]
        public void ReportsFilterByTheGivenCriteria()
        {
            // The registered fragment appears in the SQL of every report, so this one answer
            // serves all of them.
            Server.Query("Where Isvalid=1", c => Data.One("单据号", "QT01"));

            var form = new OtherForm();
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 2);
            // This first call leaves the code null and the supplier flag false, and sets the
            // house, type and product filters.
            Assert.Single(form.Search(null, "SZ", 3, begin, end, "P1", false).Tables[0].Rows);
            form.Search("QT01", "SZ", 3, begin, end, "P1", true);
            form.SearchDetail(null, null, 0, begin, end, null);
            form.SumDetail(null, "SZ", 3, begin, end, "P1");
            // When end is before begin, each report returns null and sends nothing, which the
            // count of four requests below confirms.
            Assert.Null(form.Search(null, null, 0, end, begin, null, false));
            Assert.Null(form.SearchDetail(null, null, 0, end, begin, null));
            Assert.Null(form.SumDetail(null, null, 0, end, begin, null));

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(4, r.Length);
            // The date range is widened to whole days, from 00:00:00 on the begin date to 23:59:59
            // on the end date. House and product are bound as parameters, while the type is
            // written in as the literal 3. The product filter reaches detail lines through a
            // subquery.
            Assert.EndsWith("Where Isvalid=1  and o.MakeTime>='2026-12-01 00:00:00' and o.MakeTime<='2026-12-02 23:59:59' and o.HouseCode=@houseCode and o.TypeID=3 and o.OtherCode in (Select otherCode from OtherDetail(nolock) where ProductCode=@productCode) ", r[0].Text);
            // With the flag false, the supplier join is left out.
            Assert.DoesNotContain("Supplier", r[0].Text);
            Assert.Equal(new object[] { "SZ", "P1" }, r[0].Parameters.Select(p => p.Value));
            // With the flag true, the supplier join is added. When a code is given, the where
            // clause holds only the code condition and the other filters are dropped.
            Assert.Contains("left outer join Supplier as s(nolock)", r[1].Text);
            Assert.EndsWith("Where Isvalid=1  and o.OtherCode=@otherCode", r[1].Text);
            // When house and product are null and the type is 0, only the date range is left, and
            // nothing is bound.
            Assert.EndsWith("o.MakeTime<='2026-12-02 23:59:59'", r[2].Text);
            Assert.Empty(r[2].Parameters);
            // SumDetail filters the product on the detail alias d directly rather than through a
            // subquery, and groups by product code.
            Assert.EndsWith("and o.HouseCode=@houseCode and o.TypeID=3 and d.ProductCode=@productCode group by d.productCode", r[3].Text);
        }
    }
}
