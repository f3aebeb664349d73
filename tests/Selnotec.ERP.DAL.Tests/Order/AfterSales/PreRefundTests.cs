using System;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Order.AfterSales;
using SqlServerStandIn;
using Xunit;
using RefundLogModel = Selnotec.ERP.Model.Financy.RefundLog;

namespace Selnotec.ERP.DAL.Tests.Order.AfterSales
{
    public class PreRefundTests : StandInTest
    {
        public PreRefundTests(StandInFixture fixture) : base(fixture)
        {
        }

        private static readonly DateTime Day = new DateTime(2026, 12, 1);

        private void DeclareAdd(int refundId, bool logFails)
        {
            Server.Procedure("ProcPreRefundInsert", "@FormCode bigint, @NoticeCode nvarchar(20), @RefundType int, @RefundTime datetime, @Refunder nvarchar(50), @RefundAddr nvarchar(200), "
                + "@PostalCode nvarchar(10), @InputMan nvarchar(20), @InputManName nvarchar(50), @GatherSum decimal(18,2), @Remark nvarchar(500), @phone nvarchar(50), @mobile nvarchar(50), "
                + "@poundage decimal(18,2), @userID int, @userName nvarchar(50), @RefundId int output, @Type int, @BankName nvarchar(50), @OpenAccountBank nvarchar(100), "
                + "@AccountNumber nvarchar(50), @ReturnsCode nvarchar(20)", call => new Answer { Outputs = { ["@RefundId"] = refundId } });
            Server.Procedure("ProcPreRefundLogEdit", "@RefundID int, @Operater nvarchar(50), @IP nvarchar(50), @LogTxt nvarchar(500)",
                call => logFails ? Answer.Fail(50000, "log failed") : Answer.Affected(1));
        }

        /// <summary>
        /// Both paths get identical arguments so that their recorded requests can be compared.
        /// inUnit chooses between Add, which uses a transaction, and AddWithoutUnitWork.
        /// </summary>
        private static int Add(bool inUnit, RefundLogModel log)
        {
            PreRefund preRefund = new PreRefund();
            return inUnit
                ? preRefund.Add(2012345L, "IN0001", 2, Day, "张三", "路1号", "100000", "E01", "李四", 99.5m, "", "010-1", "139", 1.5m, 1001, "u1", 1, "工行", "北京分行", "6222", "R001", log)
                : preRefund.AddWithoutUnitWork(2012345L, "IN0001", 2, Day, "张三", "路1号", "100000", "E01", "李四", 99.5m, "", "010-1", "139", 1.5m, 1001, "u1", 1, "工行", "北京分行", "6222", "R001", log);
        }

        [Fact]
        public void PreRefundsAreAddedWithTheirLogQueriedPagedAndCancelled()
        {
            DeclareAdd(41, false);
            // The answer is 1 only for "R001", so IsNeedInput should be true for R001 and false
            // for R002.
            Server.Query("SELECT count(*) FROM dbo.PreRefund WHERE [Type]=1 AND ReturnsCode=@ReturnsCode", call => Answer.Scalar(call["@ReturnsCode"].Equals("R001") ? 1 : 0));
            Server.Query("T2.Codedesc RefundTypeDesc", call => Answer.Rows(Data.Table("RefundID,RefundTypeDesc", Data.Row(41, "银行"))));
            // The page comes back as a table, while the totals come back as outputs 3 and 1.
            // PagingByCondition must copy those into its out parameters.
            Server.Procedure("ProcPreRefundPagingByCondition", "@Condition nvarchar(4000), @PageSize int, @PageNo int, @Records int output, @Pages int output",
                call => new Answer { Tables = { Data.Table("RefundID", Data.Row(41)) }, Outputs = { ["@Records"] = 3, ["@Pages"] = 1 } });
            Server.Query("update PreRefund set status=@status where RefundID=@refundId", call => Answer.Affected(1));
            Server.Query("WHERE RefundID=@RefundID", call => Answer.Rows(Data.Table("RefundID,Codedesc", Data.Row(41, "银行"))));
            Server.Query("WHERE NoticeCode = @NoticeCode AND status <> -1", call => Data.One("RefundID", 42));

            PreRefund preRefund = new PreRefund();
            RefundLogModel log = new RefundLogModel { Operater = "E01", IP = "10.0.0.1", LogTxt = "新增" };
            // The first add runs in a transaction with a full log model. The second runs without
            // one, and its log model has only the text filled in.
            Assert.Equal(41, Add(true, log));
            Assert.Equal(41, Add(false, new RefundLogModel { LogTxt = "新增" }));
            Assert.True(preRefund.IsNeedInput("R001"));
            Assert.False(preRefund.IsNeedInput("R002"));
            Assert.Equal("银行", preRefund.GetPreRefundsByCondition(" where T1.FormCode=2012345").Rows[0]["RefundTypeDesc"]);
            Assert.Equal(41, preRefund.PagingByCondition(" Status=0", 10, 1, out int records, out int pages).Rows[0]["RefundID"]);
            preRefund.UpdatePreRefundStatusCancel("41");
            preRefund.UpdatePreRefundStatus("41", "2");
            using (SqlDataReader reader = preRefund.View("41"))
            {
                Assert.True(reader.Read());
                Assert.Equal("银行", reader["Codedesc"]);
            }
            using (SqlDataReader reader = preRefund.GetByApplicationId("IN0001"))
            {
                Assert.True(reader.Read());
                Assert.Equal(42, reader["RefundID"]);
            }

            // Add writes the new id 41 back into the log model it was given, and r[1] shows that
            // same 41 sent as @RefundID.
            Assert.Equal(41, log.RefundID);
            Assert.Equal(new[] { 3, 1 }, new[] { records, pages });
            // Request order: 0 and 1 are the transactional insert and log, 2 and 3 the insert and
            // log without a transaction, 4 and 5 IsNeedInput, 6 GetPreRefundsByCondition, 7
            // paging, 8 cancel, 9 status update, 10 View, 11 GetByApplicationId.
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { 2012345L, "IN0001", Day, 99.5m, 1.5m, 1001, 1, "6222", "R001" },
                new[] { "@FormCode", "@NoticeCode", "@RefundTime", "@GatherSum", "@poundage", "@userID", "@Type", "@AccountNumber", "@ReturnsCode" }.Select(n => r[0][n]));
            Assert.Equal(new object[] { 41, "E01", "10.0.0.1", "新增" }, r[1].Parameters.Select(p => p.Value));
            // A non-zero TransactionId shows that the insert ran in a transaction. The log shares
            // that id and ends committed.
            Assert.NotEqual(0, r[0].TransactionId);
            Assert.Equal(r[0].TransactionId, r[1].TransactionId);
            Assert.Equal(TransactionOutcome.Committed, r[1].Outcome);
            Assert.Equal(new[] { "ProcPreRefundInsert", "ProcPreRefundLogEdit" }, new[] { r[2].Text, r[3].Text });
            // A TransactionId of 0 means the log of AddWithoutUnitWork ran outside any
            // transaction.
            Assert.Equal(0, r[3].TransactionId);
            // The condition is appended to the SQL and followed by one space, so the text ends
            // with it.
            Assert.EndsWith("where T1.FormCode=2012345 ", r[6].Text);
            // Cancelling sends the id and the status "-1" as strings, through the same update that
            // UpdatePreRefundStatus uses.
            Assert.Equal(new object[] { "41", "-1" }, r[8].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "41", "2" }, r[9].Parameters.Select(p => p.Value));
            Assert.Equal("41", r[10]["@RefundID"]);
            Assert.Equal("IN0001", r[11]["@NoticeCode"]);
        }

        [Fact]
        public void AnAddWritesNoLogWithoutANewIdAndRollsBackTheInsertWhenItsLogFails()
        {
            // When the insert returns id 0, neither path calls the log procedure, so only the two
            // inserts are recorded.
            DeclareAdd(0, false);
            RefundLogModel log = new RefundLogModel { LogTxt = "新增" };
            Assert.Equal(0, Add(true, log));
            Assert.Equal(0, Add(false, log));
            Assert.Equal(new[] { "ProcPreRefundInsert", "ProcPreRefundInsert" }, Server.Requests.Select(x => x.Text));

            // Clearing drops the requests recorded so far, so the counts below cover only the
            // failing add.
            Server.Clear();
            DeclareAdd(41, true);
            // The 50000 error from the log surfaces as a SqlException. The insert and the log
            // share one transaction, and both end rolled back.
            Assert.Throws<SqlException>(() => Add(true, log));
            Assert.Equal(2, Server.Requests.Count);
            Assert.Equal(Server.Requests[0].TransactionId, Server.Requests[1].TransactionId);
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));
        }
    }
}
