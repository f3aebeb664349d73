/*
 * Tests GiftCardBatchDAL, which imports, adds, updates and deletes gift card batches through
 * stored procedures and reads them with inline SQL. Import and add return the new batch's @BatchID
 * output value. GetGiftCardBatchModel maps one row to a GiftCardBatch, turning null columns into
 * defaults, and returns null when no row is found. The other reads return a bool or a string,
 * which is empty when nothing matches. SearchGiftCardBatch adds a where condition only for the
 * filters that are given.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Mail;
using Selnotec.ERP.Model.Mail;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Mail
{
    public class GiftCardBatchDALTests : StandInTest
    {
        public GiftCardBatchDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Parameter list shared by the insert and update procedure declarations below.
        /// </summary>
        private const string Rules = "@IsMulti varchar(5), @AllowExp varchar(5), @AllowSpe varchar(5), @AllowTrans varchar(5), @Accounting int, @DeptNO varchar(20), @NeedCommission varchar(5), @Applicant nvarchar(50), @Remarks nvarchar(500)";
        /// <summary>
        /// The batch table's columns as the server returns them: 23 names, which is why the null
        /// row further down pads its two values with 21 nulls.
        /// </summary>
        private const string Columns = "BatchID,CardBatchID,BatchDate,CardSum,CardNumber,CardType,BeginTime,EndTime,NeedSum,UserType,IsMulti,CommonCardSign,AllowExp,AllowSpe,AllowTrans,Accounting,DeptNO,NeedCommission,Applicant,Remarks,CreateTime,CreatePerson,Memo";

        [Fact]
        public void ImportsAddsUpdatesAndDeletesBatches()
        {
            // The import procedure declares @UserType as int, while insert and update declare it
            // as varchar(2).
            Server.Procedure("ProcGiftCardBatchImport", "@BatchID int output, @CardBatchID varchar(50), @CardSum decimal(18,2), @CardNumber int, @BeginTime datetime, @EndTime datetime, @NeedSum decimal(18,2), @UserType int, @IsMulti varchar(5), @AllowExp varchar(5), @AllowSpe varchar(5), @AllowTrans varchar(5), @DeptNO varchar(20), @Applicant nvarchar(50), @Remarks nvarchar(500), @CreatePerson nvarchar(50)",
                call => new Answer { Outputs = { ["@BatchID"] = 31 } });
            Server.Procedure("ProcGiftCardBatchInsert", "@BatchID int output, @CardBatchID varchar(50), @CardSum decimal(18,2), @CardNumber int, @CardType varchar(2), @BeginTime datetime, @EndTime datetime, @NeedSum decimal(18,2), @UserType varchar(2), " + Rules + ", @CreatePerson nvarchar(50), @Memo nvarchar(500)",
                call => new Answer { Outputs = { ["@BatchID"] = 32 } });
            Server.Procedure("ProcGiftCardBatchUpdate", "@BatchID int, @CardBatchID varchar(50), @CardSum decimal(18,2), @CardNumber int, @CardType varchar(2), @BeginTime datetime, @EndTime datetime, @NeedSum decimal(18,2), @UserType varchar(2), " + Rules + ", @Memo nvarchar(500)", call => Answer.Affected(1));
            Server.Procedure("ProcGiftCardBatchDelete", "@BatchID int", call => Answer.Affected(1));

            GiftCardBatchDAL dal = new GiftCardBatchDAL();
            // The 31 returned is the procedure's @BatchID output value.
            Assert.Equal(31, dal.ImportGiftCardBatch(0, "GB01", 50m, 100, "2026-01-01", "2026-12-31", 200m, 1, "0", "1", "0", "1", "D01", "张三", "导入", "admin"));
            Assert.Equal(32, dal.AddGiftCardBatch(0, "GB02", 20m, "2", 10, "2026-01-01", "2026-06-30", 99.5m, "-1", "1", "0", "1", "0", 4, "D02", "1", "李四", "备注", "admin", "批次说明"));
            dal.UpdateGiftCardBatch(32, "GB02", 25m, "2", 12, "2026-01-01", "2026-07-31", 99.5m, "0", "1", "0", "1", "0", 4, "D02", "0", "李四", "改", "新说明");
            dal.DeleteGiftCardBatch(32);

            Request[] requests = Server.Requests.ToArray();
            // The date string 2026-12-31 arrives as a DateTime, matching the declared datetime
            // type of @EndTime.
            Assert.Equal(new object[] { "GB01", 100, new DateTime(2026, 12, 31), 1, "导入", "admin" }, new[] { "@CardBatchID", "@CardNumber", "@EndTime", "@UserType", "@Remarks", "@CreatePerson" }.Select(n => requests[0][n]));
            // User type -1 stays the string "-1", because insert declares @UserType as varchar(2).
            Assert.Equal(new object[] { 10, "2", 99.5m, "-1", 4, "1", "admin", "批次说明" }, new[] { "@CardNumber", "@CardType", "@NeedSum", "@UserType", "@Accounting", "@NeedCommission", "@CreatePerson", "@Memo" }.Select(n => requests[1][n]));
            Assert.Equal(new object[] { 32, 12, 25m, "改", "新说明" }, new[] { "@BatchID", "@CardNumber", "@CardSum", "@Remarks", "@Memo" }.Select(n => requests[2][n]));
            Assert.Equal(32, requests[3]["@BatchID"]);
        }

        [Fact]
        public void ReadsABatchChecksItAndFindsItsCardsAndMemo()
        {
            DateTime day = new DateTime(2026, 1, 1);
            Server.Query("from GiftCardBatch where BatchID=@BatchID", call => Answer.Rows(Data.Table(Columns,
                Data.Row(32, "GB02", day, 20m, 10, 2, day, day.AddDays(30), 99.5m, -1, true, false, "1", "0", "true", 4, "D02", 1, "李四", "备注", day, "admin", "批次说明"))));
            Server.Query("SELECT * FROM dbo.GiftCardBatch where CardBatchID=@CardBatchID", call => Data.One("BatchID", 32));
            Server.Query("FROM dbo.GiftCardBatch b,GiftCard c WHERE", call => Answer.Rows(Data.Table("BatchID,Remarks,Memo", Data.Row(32, "备注", "批次说明"))));
            Server.Query("FROM GiftCard gc WHERE CardID LIKE @BatchId + '%'", call => Data.One("CardID", "GB020001"));

            GiftCardBatchDAL dal = new GiftCardBatchDAL();
            GiftCardBatch model = dal.GetGiftCardBatchModel(32);
            Assert.Equal(new object[] { 32, "GB02", 20m, 10, 2, 99.5m, -1, 4, "D02", "李四", "备注", "admin", "批次说明" },
                new object[] { model.BatchID, model.CardBatchID, model.CardSum, model.CardNumber, model.CardType, model.NeedSum, model.UserType, model.Accounting, model.DeptNO, model.Applicant, model.Remarks, model.CreatePerson, model.Memo });
            // The flags arrive in mixed forms (bit, "1"/"0", "true" and integer 1) and all map to
            // bool, giving true, false, true, false, true, true here.
            Assert.Equal(new[] { true, false, true, false, true, true }, new[] { model.IsMulti, model.CommonCardSign, model.AllowExp, model.AllowSpe, model.AllowTrans, model.NeedCommission });
            Assert.Equal(day.AddDays(30), model.EndTime);
            Assert.True(dal.CheckCardBatchIDExist("GB02"));
            Assert.Equal("批次说明", dal.GetGiftCardMemo("GB020001"));
            Assert.Equal("GB020001", dal.GetGiftCardIdByBatchId("GB02"));

            Request[] requests = Server.Requests.ToArray();
            // Each read sends one request in call order, so index i pairs each call with the
            // parameter it was given.
            Assert.Equal(new object[] { 32, "GB02", "GB020001", "GB02" }, new[] { "@BatchID", "@CardBatchID", "@CardID", "@BatchId" }.Select((n, i) => requests[i][n]));
        }

        [Fact]
        public void AMissingBatchCardOrEmptyColumnsGiveNullEmptyAndDefaults()
        {
            // Batch 1 returns a row whose columns after the first two are all null; any other id
            // returns no rows.
            Server.Query("from GiftCardBatch where BatchID=@BatchID", call => (int)call["@BatchID"] == 1
                ? Answer.Rows(Data.Table(Columns, Data.Row(new object[] { 1, "GB01" }.Concat(Enumerable.Repeat<object>(null, 21)).ToArray())))
                : Answer.Rows(Data.Table(Columns)));
            Server.Query("SELECT * FROM dbo.GiftCardBatch where CardBatchID=@CardBatchID", call => Answer.Rows(Data.Table("BatchID")));
            Server.Query("FROM dbo.GiftCardBatch b,GiftCard c WHERE", call => Answer.Rows(Data.Table("Memo")));
            Server.Query("FROM GiftCard gc WHERE CardID LIKE @BatchId + '%'", call => Answer.Rows(Data.Table("CardID")));

            GiftCardBatchDAL dal = new GiftCardBatchDAL();
            GiftCardBatch model = dal.GetGiftCardBatchModel(1);
            // Null columns fall back to 0, false, DateTime.MinValue and empty strings rather than
            // failing the conversion.
            Assert.Equal(new object[] { 0m, 0, false, DateTime.MinValue, "", "" }, new object[] { model.CardSum, model.CardType, model.IsMulti, model.BeginTime, model.Memo, model.DeptNO });
            Assert.Null(dal.GetGiftCardBatchModel(2));
            // An empty result gives false here, and the two string reads below give an empty
            // string rather than null.
            Assert.False(dal.CheckCardBatchIDExist("GB09"));
            Assert.Equal("", dal.GetGiftCardMemo("GB090001"));
            Assert.Equal("", dal.GetGiftCardIdByBatchId("GB09"));
        }

        [Fact]
        public void SearchFiltersByBatchAndDeptOnlyWhenGiven()
        {
            // The fragment ends at the join, so it matches the search statement whatever condition
            // follows.
            Server.Query("b.DeptName from dbo.GiftCardBatch a LEFT JOIN dbo.Dept b ON a.deptno=b.DeptNo", call => Answer.Rows(Data.Table("BatchID,CardTypeName", Data.Row(32, "礼金卡"))));

            GiftCardBatchDAL dal = new GiftCardBatchDAL();
            Assert.Equal("礼金卡", dal.SearchGiftCardBatch("GB02", "D02").Rows[0]["CardTypeName"]);
            // A blank batch id counts as not given, as does an empty dept, so this search sends no
            // filter.
            dal.SearchGiftCardBatch(" ", "");

            Request[] requests = Server.Requests.ToArray();
            // With both filters given, the condition is built from named parameters, and the
            // values travel only as @CardBatchID and @DeptNo.
            Assert.EndsWith("b.DeptNo  where   a.CardBatchID=@CardBatchID and a.DeptNO=@DeptNo", requests[0].Text);
            Assert.Equal(new object[] { "GB02", "D02" }, new[] { "@CardBatchID", "@DeptNo" }.Select(n => requests[0][n]));
            // Without filters, no where follows the table name and no parameters are sent.
            Assert.DoesNotContain("where", requests[1].Text.Substring(requests[1].Text.IndexOf("dbo.GiftCardBatch")));
            Assert.Empty(requests[1].Parameters);
        }
    }
}
