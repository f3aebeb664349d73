/*
 * Tests the after-sales Refund DAL. It covers writes through refund stored procedures, with their
 * logs and transactions, and reads that return readers, tables, paging outputs, counts and sums.
 * Each test declares procedures and text fragments on Server, calls Refund, then checks the
 * recorded requests' names, bound values, transaction ids and outcomes. Writes that take a
 * RefundLog send the log procedure in the refund's transaction, so a failing log rolls both back.
 * SetUserMoney joins a transaction the caller opens, and the pre-refund and refund-money calls
 * join an ambient unit of work.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Order.AfterSales;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;
using RefundLogModel = Selnotec.ERP.Model.Financy.RefundLog;

namespace Selnotec.ERP.DAL.Tests.Order.AfterSales
{
    public class RefundTests : StandInTest
    {
        public RefundTests(StandInFixture fixture) : base(fixture)
        {
        }

        private static readonly DateTime Day = new DateTime(2026, 12, 1);

        private const string InsertParams = "@FormCode bigint, @NoticeCode nvarchar(20), @RefundType int, @RefundTime datetime, @Refunder nvarchar(50), @RefundAddr nvarchar(200), "
            + "@PostalCode nvarchar(10), @InputMan nvarchar(20), @InputManName nvarchar(50), @GatherSum decimal(18,2), @Remark nvarchar(500), @phone nvarchar(50), @mobile nvarchar(50), "
            + "@poundage decimal(18,2), @userID int, @userName nvarchar(50), @RefundId int output, @Type int, @BankName nvarchar(50), @OpenAccountBank nvarchar(100), @AccountNumber nvarchar(50)";

        /// <summary>
        /// Registers every write procedure. With logFails set, the log procedure answers SQL error
        /// 50000, which the tests expect to surface as SqlException.
        /// </summary>
        private void DeclareWrites(bool logFails)
        {
            Server.Procedure("ProcRefundInsertEx1", InsertParams, call => new Answer { Outputs = { ["@RefundId"] = 51 } });
            Server.Procedure("ProcRefundInsertEx2", InsertParams + ", @ReturnsCode nvarchar(20)", call => new Answer { Outputs = { ["@RefundId"] = 52 } });
            Server.Procedure("ProcRefundLogEdit", "@RefundID int, @Operater nvarchar(50), @IP nvarchar(50), @LogTxt nvarchar(500)", call => logFails ? Answer.Fail(50000, "log failed") : Answer.Affected(1));
            Server.Procedure("ProcRefundUpdateStatus", "@RefundID int, @Status int", call => Answer.Affected(1));
            Server.Procedure("ProcRefundDelete", "@RefundID int", call => Answer.Affected(1));
            Server.Procedure("ProcRefundUpdate", "@RefundID int, @RefundType int, @RefundTime datetime, @Refunder nvarchar(50), @RefundAddr nvarchar(200), @PostalCode nvarchar(10), "
                + "@GatherSum decimal(18,2), @Remark nvarchar(500), @Phone nvarchar(50), @Mobile nvarchar(50), @Poundage decimal(18,2), @AbnormityAnswer nvarchar(500), @Type int, "
                + "@BankName nvarchar(50), @OpenAccountBank nvarchar(100), @AccountNumber nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcRefundEdit", "@Index int, @RefundID int, @AbnormityDesc nvarchar(500), @RemarkFinance nvarchar(500), @Money decimal(18,2), @HandlingCharge decimal(18,2), @RefundBank nvarchar(20)",
                call => Answer.Affected(1));
        }

        /// <summary>
        /// Edits refund 52 through ProcRefundUpdate followed by its log. The success test and the
        /// failure test share this call.
        /// </summary>
        private static void Edit(Refund refund, RefundLogModel log)
        {
            refund.Edit(52, 2, Day, "张三", "路1号", "100000", "E01", "李四", 80m, "改", "010-1", "139", 1m, 1001, "u1", "已答复", 1, "工行", "北京分行", "6222", log);
        }

        [Fact]
        public void RefundsAreAddedWithTheirLogChangedAndDeleted()
        {
            DeclareWrites(false);
            Server.Procedure("ProcBankSetUserMoneyEx", "@UserID int, @UserMoney decimal(18,2), @FormCode bigint, @PaymentTypeID char(2), @GiftSum decimal(18,2), @InputMan varchar(50), "
                + "@ByPeople varchar(50), @Remark nvarchar(200), @IP nvarchar(50)", call => Answer.Affected(1));

            Refund refund = new Refund();
            RefundLogModel log = new RefundLogModel { Operater = "E01", IP = "10.0.0.1", LogTxt = "退款" };
            // Without a returns code or log, Add uses ProcRefundInsertEx1 and returns its
            // @RefundId output, 51.
            Assert.Equal(51, refund.Add(2012345L, "IN0001", 2, Day, "张三", "路1号", "100000", "E01", "李四", 99.5m, "", "010-1", "139", 1.5m, 1001, "u1", 1, "工行", "北京分行", "6222"));
            // With a returns code and a log, Add uses ProcRefundInsertEx2 and then logs against
            // the new id 52 in the same transaction.
            Assert.Equal(52, refund.Add(2012345L, "IN0001", 2, Day, "张三", "路1号", "100000", "E01", "李四", 99.5m, "", "010-1", "139", 1.5m, 1001, "u1", 2, "工行", "北京分行", "6222", "R001", log));
            // AddWithoutUnitWork sends the same two procedures, and only their names are checked.
            Assert.Equal(52, refund.AddWithoutUnitWork(2012345L, "IN0001", 2, Day, "张三", "路1号", "100000", "E01", "李四", 99.5m, "", "010-1", "139", 1.5m, 1001, "u1", 2, "", "", "", "R001", log));
            refund.UpdateStatusWithoutUnitWork(52, 2);
            refund.Delete(51);
            refund.UpdateStatus(52, 3);
            Edit(refund, log);
            refund.FinanceEdit(1, 52, "无", "已核", 80m, 2m, "01", log, 1001);
            // SetUserMoney takes the caller's transaction, so the test opens the connection and
            // commits the transaction itself.
            using (SqlConnection conn = new SqlConnection(DBConn.ConnString))
            {
                conn.Open();
                using (SqlTransaction tran = conn.BeginTransaction())
                {
                    refund.SetUserMoney(1001, 80m, 2012345L, "7", 0m, "E01", "李四", "退款", "10.0.0.1", tran);
                    tran.Commit();
                }
            }

            Request[] r = Server.Requests.ToArray();
            // Thirteen requests in call order. Each logged write is followed by ProcRefundLogEdit.
            Assert.Equal(new[] { "ProcRefundInsertEx1", "ProcRefundInsertEx2", "ProcRefundLogEdit", "ProcRefundInsertEx2", "ProcRefundLogEdit", "ProcRefundUpdateStatus", "ProcRefundDelete",
                "ProcRefundUpdateStatus", "ProcRefundUpdate", "ProcRefundLogEdit", "ProcRefundEdit", "ProcRefundLogEdit", "ProcBankSetUserMoneyEx" }, r.Select(x => x.Text));
            // Add binds the form code as a long and money as decimals, and binds the type and bank
            // fields after the output slot.
            Assert.Equal(new object[] { 2012345L, Day, 99.5m, 1.5m, 1001, "u1", 1, "工行", "6222" },
                new[] { "@FormCode", "@RefundTime", "@GatherSum", "@poundage", "@userID", "@userName", "@Type", "@BankName", "@AccountNumber" }.Select(n => r[0][n]));
            Assert.Equal(new object[] { 2, "R001" }, new[] { "@Type", "@ReturnsCode" }.Select(n => r[1][n]));
            // The log gets the new refund id, followed by the log's operator, IP and text.
            Assert.Equal(new object[] { 52, "E01", "10.0.0.1", "退款" }, r[2].Parameters.Select(p => p.Value));
            Assert.Equal(r[1].TransactionId, r[2].TransactionId);
            Assert.Equal(TransactionOutcome.Committed, r[2].Outcome);
            Assert.Equal(new object[] { 52, 2 }, r[5].Parameters.Select(p => p.Value));
            Assert.Equal(51, r[6]["@RefundID"]);
            Assert.Equal(new object[] { 52, 3 }, r[7].Parameters.Select(p => p.Value));
            // Edit maps its arguments by name: gather sum 80, poundage 1, the answer text, type 1
            // and the opening bank.
            Assert.Equal(new object[] { 52, 80m, 1m, "已答复", 1, "北京分行" }, new[] { "@RefundID", "@GatherSum", "@Poundage", "@AbnormityAnswer", "@Type", "@OpenAccountBank" }.Select(n => r[8][n]));
            Assert.Equal(new object[] { 1, 52, "无", "已核", 80m, 2m, "01" }, r[10].Parameters.Select(p => p.Value));
            // Edit and FinanceEdit each run their procedure and the log in one transaction, which
            // commits after the log.
            foreach (int i in new[] { 8, 10 })
            {
                Assert.NotEqual(0, r[i].TransactionId);
                Assert.Equal(r[i].TransactionId, r[i + 1].TransactionId);
                Assert.Equal(TransactionOutcome.Committed, r[i + 1].Outcome);
            }
            // SetUserMoney binds its nine arguments in order and commits with the caller's
            // transaction.
            Assert.Equal(new object[] { 1001, 80m, 2012345L, "7", 0m, "E01", "李四", "退款", "10.0.0.1" }, r[12].Parameters.Select(p => p.Value));
            Assert.Equal(TransactionOutcome.Committed, r[12].Outcome);
        }

        [Fact]
        public void AFailedLogRollsBackTheRefundItWasWrittenWith()
        {
            DeclareWrites(true);
            Refund refund = new Refund();
            RefundLogModel log = new RefundLogModel { LogTxt = "退款" };

            // Each logged write fails at its log call, and the exception escapes once the refund
            // change is rolled back.
            Assert.Throws<SqlException>(() => refund.Add(2012345L, "IN0001", 2, Day, "张三", "", "", "E01", "李四", 99.5m, "", "", "", 0m, 1001, "u1", 2, "", "", "", "R001", log));
            Assert.Throws<SqlException>(() => Edit(refund, log));
            Assert.Throws<SqlException>(() => refund.FinanceEdit(1, 52, "无", "已核", 80m, 2m, "01", log, 1001));

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new[] { "ProcRefundInsertEx2", "ProcRefundLogEdit", "ProcRefundUpdate", "ProcRefundLogEdit", "ProcRefundEdit", "ProcRefundLogEdit" }, r.Select(x => x.Text));
            Assert.All(r, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));
            // Add, Edit and FinanceEdit each ran in a transaction of their own.
            Assert.Equal(3, r.Select(x => x.TransactionId).Distinct().Count());
        }

        [Fact]
        public void CreatingARefundFromAPreRefundLeavesTheConnectionFreeForTheNextCommandOfTheUnit()
        {
            Server.Procedure("ProcRefundInsertByPreRefundId", "@preRefundId nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcReturnsFormGetRefundMoney", "@ReturnsCode varchar(20), @FormCode bigint, @RefundMoney decimal(18,2) output", call => new Answer { Outputs = { ["@RefundMoney"] = 80.5m } });

            decimal money;
            // Commands issued while this unit is open share its connection and transaction, and
            // Complete commits them.
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                Refund refund = new Refund();
                // This call must leave nothing open on the unit's connection, or the next command
                // on that connection could not run.
                refund.CreateRefundByPreRefundId("41");
                // Reads the @RefundMoney output, 80.5.
                money = refund.GetRefundMoneyByUnit("R001", 2012345L);
                uow.Complete();
            }

            Assert.Equal(80.5m, money);
            Request[] r = Server.Requests.ToArray();
            Assert.Equal("41", r[0]["@preRefundId"]);
            Assert.Equal(new object[] { "R001", 2012345L }, new[] { "@ReturnsCode", "@FormCode" }.Select(n => r[1][n]));
            // Both calls ran in the unit's single transaction, which committed.
            Assert.Equal(r[0].TransactionId, r[1].TransactionId);
            Assert.Equal(TransactionOutcome.Committed, r[1].Outcome);
        }

        [Fact]
        public void QueriesHandBackRowsCountsSumsAndOutputs()
        {
            Server.Procedure("ProcRefundView", "@RefundID int", call => Answer.Rows(Data.Table("RefundID,GatherSum", Data.Row(52, 80m))));
            Server.Procedure("ProcRefundPagingByCondition", "@Condition nvarchar(4000), @PageSize int, @PageNo int, @Records int output, @Pages int output",
                call => new Answer { Tables = { Data.Table("RefundID", Data.Row(52)) }, Outputs = { ["@Records"] = 11, ["@Pages"] = 2 } });
            Server.Procedure("ProcRefundPagingByConditionEx2", "@Index int, @Condition nvarchar(4000), @PageSize int, @PageNo int, @Records int output, @Pages int output, @GatherSum decimal(18,2) output",
                call => new Answer { Tables = { Data.Table("RefundID", Data.Row(53)) }, Outputs = { ["@Records"] = 21, ["@Pages"] = 3, ["@GatherSum"] = 160.5m } });
            Server.Query("left join OrderForm o on tt.FormCode=o.FormCode", call => Answer.Rows(Data.Table("RefundID,Addressee", Data.Row(52, "张三"))));
            Server.Query("select CreateTime,FormCode,GatherSum,sci1.codedesc,InputManName,InputMan FROM Refund", call => Data.One("FormCode", 2012345L));
            Server.Procedure("ProcRefundTransferForExcel", "@condition nvarchar(4000)", call => Data.One("FormCode", 2012345L));
            Server.Query("SELECT FormCode,GatherSum FROM Refund tt", call => Answer.Rows(Data.Table("FormCode,GatherSum", Data.Row(2012345L, 80m))));
            Server.Query("sci3.codedesc RefundBankName", call => Answer.Rows(Data.Table("FormCode,RefundBankName", Data.Row(2012345L, "工行"))));
            Server.Procedure("ProcGetRefundInfoByReturnCode", "@ReturnsCode nvarchar(20)", call => Data.One("RefundID", 52));
            // A freight input exists only for returns code R001.
            Server.Query("FROM dbo.Refund(Nolock) WHERE [Type]=2 AND ReturnsCode=@ReturnsCode", call => Answer.Scalar(call["@ReturnsCode"].Equals("R001") ? 1 : 0));
            // GetRefundId writes the form code into the text as a quoted literal. 2099999 answers
            // no row.
            Server.Query("SELECT top 1 RefundId FROM dbo.Refund WHERE [Type]=2 AND FormCode='2012345'", call => Data.One("RefundId", 54));
            Server.Query("SELECT top 1 RefundId FROM dbo.Refund WHERE [Type]=2 AND FormCode='2099999'", call => Answer.Rows(Data.Table("RefundId")));
            // The freight sum is 12.5 for R001 and DBNull for any other code.
            Server.Query("SELECT SUM(GatherSum) FROM dbo.Refund WHERE [Type]=2", call => Answer.Scalar(call["@ReturnsCode"].Equals("R001") ? (object)12.5m : DBNull.Value));
            Server.Query("SELECT COUNT(1) FROM dbo.Refund WHERE ReturnsCode = @ReturnsCode AND Status = 1", call => Answer.Scalar(1));
            Server.Query("UPDATE dbo.Refund SET GatherSum = @GatherSum", call => Answer.Affected(1));
            Server.Query("SELECT Reason FROM ReturnsDetail d", call => Data.One("Reason", "尺码"));
            Server.Procedure("ProcReturnsFormGetRefundMoney", "@ReturnsCode varchar(20), @FormCode bigint, @RefundMoney decimal(18,2) output", call => new Answer { Outputs = { ["@RefundMoney"] = 80.5m } });

            Refund refund = new Refund();
            using (SqlDataReader reader = refund.View(52))
            {
                Assert.True(reader.Read());
                Assert.Equal(80m, reader["GatherSum"]);
            }
            // The paging outputs come back through the out parameters.
            Assert.Equal(52, refund.PagingByCondition(" Status=1", 10, 2, out int records, out int pages).Tables[0].Rows[0]["RefundID"]);
            Assert.Equal(new[] { 11, 2 }, new[] { records, pages });
            // The Ex2 overload also hands back the page's gather sum, 160.5, through its last out
            // parameter.
            Assert.Equal(53, refund.PagingByCondition(1, " Status=1", 10, 3, out records, out pages, out decimal gatherSum).Tables[0].Rows[0]["RefundID"]);
            Assert.Equal(new[] { 21, 3 }, new[] { records, pages });
            Assert.Equal(160.5m, gatherSum);
            using (SqlDataReader reader = refund.GetReaderByCondition(1, " where tt.Status=1"))
            {
                Assert.True(reader.Read());
                Assert.Equal("张三", reader["Addressee"]);
            }
            // Index 2 returns null without sending a command, so the next request, r[4], belongs
            // to the string overload.
            Assert.Null(refund.GetReaderByCondition(2, " where tt.Status=1"));
            using (SqlDataReader reader = refund.GetReaderByCondition(" where Refund.Status=1"))
            {
                Assert.True(reader.Read());
            }
            Assert.Single(refund.GetReaderTransferForExcelByCondition(" Status=1").Rows);
            using (SqlDataReader reader = refund.ExportUser(" where tt.Status=1"))
            {
                Assert.True(reader.Read());
                Assert.Equal(80m, reader["GatherSum"]);
            }
            using (SqlDataReader reader = refund.ExportUserLog(" where tt.Status=1"))
            {
                Assert.True(reader.Read());
                Assert.Equal("工行", reader["RefundBankName"]);
            }
            using (SqlDataReader reader = refund.GetRefundInfoByReturnCode("R001"))
            {
                Assert.True(reader.Read());
                Assert.Equal(52, reader["RefundID"]);
            }
            Assert.True(refund.IsFreightInput("R001"));
            Assert.False(refund.IsFreightInput("R002"));
            Assert.Equal(54, refund.GetRefundId(2012345L));
            // No row gives 0.
            Assert.Equal(0, refund.GetRefundId(2099999L));
            Assert.Equal(12.5m, refund.FreightMoney("R001"));
            Assert.True(refund.IsExistRefund("R001"));
            refund.UpdateRefund("R001", 70m, "E01", null);
            Assert.Equal("尺码", refund.GetReturnsDetailReason("R001").Rows[0]["Reason"]);
            Assert.Equal(80.5m, refund.GetRefundMoney("R001", 2012345L));

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(52, r[0]["@RefundID"]);
            Assert.Equal(new object[] { 1, " Status=1", 10, 3 }, r[2].Parameters.Take(4).Select(p => p.Value));
            Assert.EndsWith(" where tt.Status=1 order by RefundID", r[3].Text);
            Assert.EndsWith(" where Refund.Status=1", r[4].Text);
            Assert.Equal(" Status=1", r[5]["@condition"]);
            Assert.EndsWith(" where tt.Status=1 order by RefundID", r[7].Text);
            Assert.Equal("R001", r[8]["@ReturnsCode"]);
            // UpdateRefund sends the amount, the operator, its null argument as an empty string,
            // and then the returns code.
            Assert.Equal(new object[] { 70m, "E01", "", "R001" }, r[15].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "R001", 2012345L }, r[17].Parameters.Take(2).Select(p => p.Value));
            // A DBNull freight sum reads as 0.
            Assert.Equal(0m, refund.FreightMoney("R002"));
        }
    }
}
