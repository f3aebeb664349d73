/*
 * Checks MailSendDAL: sending replies, moving sent mails between boxes, single-value lookups,
 * paged sender lists, the filtered search, and adding an order task with product suggestions.
 * Calls are stubbed on Server by procedure name and signature or by query text. Results are
 * checked through Server.Requests, whose indices follow call order. The task tests also check each
 * request's transaction ID and outcome, and that no unit of work stays open after a failure.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Mail;
using Selnotec.ERP.Model.CS;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Mail
{
    public class MailSendDALTests : StandInTest
    {
        public MailSendDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        private const string TaskInsert = "@id int output, @CategoryID varchar(10), @Title nvarchar(100), @FormCode bigint, @Problem nvarchar(500), @Level int, @ToDept varchar(20), @InputMan varchar(50), @UpwardType varchar(10), @UserName varchar(50), @UserTrueName nvarchar(50), @Address nvarchar(200), @Phone varchar(50), @CurrentExecutor varchar(50), @OffTime varchar(30), @Advice nvarchar(500), @SalesType varchar(10), @Sex varchar(2), @Email varchar(100), @OrderType int";

        /// <summary>
        /// Shared by both task tests so they send identical arguments. Advice is null, which the
        /// insert sends as DBNull.Value.
        /// </summary>
        private static int AddTask(List<CsWorkProductSuggest> suggests)
        {
            return new MailSendDAL().AddOrderTask(0, "3", "换货", 2012345678L, "尺码", 1, "D05", "u01", "1", "zhang", "张三", "北京", "138", "u02", "2026-12-02", null, "1", "男", "z@x.com", 2, suggests);
        }

        [Fact]
        public void SendsMovesAndReadsMails()
        {
            // The send procedure takes the visible recipients and, separately, a Bcc list with its
            // own body text.
            Server.Procedure("ProcMailSendInsert2", "@MailID int, @MailFrom varchar(100), @MailFromName nvarchar(50), @MailTo varchar(500), @Subject nvarchar(200), @BodyText nvarchar(max), @CustomerType varchar(10), @TemplateID int, @TaskID int, @CreatePerson varchar(50), @Bcc varchar(500), @BccBodyText nvarchar(max)", call => Answer.Affected(1));
            foreach (string name in new[] { "ProcMailSendDelete", "ProcMailSendForeverDelete", "ProcMailSendRestore" })
            {
                Server.Procedure(name, "@MailSendID int, @UserCode varchar(50), @UserName nvarchar(50)", call => Answer.Affected(1));
            }
            Server.Query("select * from MailSend where MailSendID=@MailSendID", call => Answer.Rows(Data.Table("MailSendID,MailID,BodyText", Data.Row(61, 501, "回复正文"))));
            Server.Query("SELECT *FROM dbo.OrderForm WHERE FormCode=@FormCode", call => Data.One("FormCode", 2012345678L));
            Server.Query("WHERE CodeType='MailSendStatus' ORDER BY OrderBy", call => Answer.Rows(Data.Table("StatusID,StatusName", Data.Row("1", "已发送"))));
            Server.Query("SELECT *FROM dbo.MailSend WHERE MailID=@MailID", call => Answer.Rows(Data.Table("MailSendID,TaskID", Data.Row(61, 77))));

            MailSendDAL dal = new MailSendDAL();
            dal.AddMailSend(501, "kf@x.com", "客服", "a@b.com", "回复", "回复正文", "1", 5, 77, "u01", "c@b.com", "抄送");
            dal.DeleteMailSend(61, "u01", "王五");
            dal.ForeverDeleteMailSend(62, "u01", "王五");
            dal.RestoreMailSendReceive(63, "u01", "王五");
            Assert.Equal("回复正文", dal.GetBodyText(61));
            // GetMailID returns the MailID column of the sent mail as a string, so 501 comes back
            // as "501".
            Assert.Equal("501", dal.GetMailID(61));
            Assert.Equal(2012345678L, dal.SearchOrderForm("2012345678").Tables[0].Rows[0]["FormCode"]);
            Assert.Equal("已发送", dal.GetMailStatus().Rows[0]["StatusName"]);
            Assert.Equal(61, dal.GetMailReplyInfo(501).Rows[0]["MailSendID"]);
            // GetTaskID reads the TaskID of the sent mail linked to the received mail ID and
            // returns it as an int.
            Assert.Equal(77, dal.GetTaskID(501));

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { 501, "kf@x.com", "a@b.com", 5, 77, "c@b.com", "抄送" }, new[] { "@MailID", "@MailFrom", "@MailTo", "@TemplateID", "@TaskID", "@Bcc", "@BccBodyText" }.Select(n => requests[0][n]));
            // Requests 1 to 3 are the delete, permanent delete and restore calls, each keyed by
            // @MailSendID.
            Assert.Equal(new object[] { 61, 62, 63 }, requests.Skip(1).Take(3).Select(r => r["@MailSendID"]));
            // The order form search sends the form code as text, though the stubbed row holds it
            // as a long.
            Assert.Equal("2012345678", requests[6]["@FormCode"]);
            // Request 9 is GetTaskID. It comes after the insert, three moves, body text, mail ID,
            // order form, status list and reply info.
            Assert.Equal(501, requests[9]["@MailID"]);
        }

        [Fact]
        public void AMissingMailGivesEmptyTextAndNoTask()
        {
            // Both lookups answer with empty tables, so the two string reads give "" and GetTaskID
            // gives 0.
            Server.Query("from MailSend where MailSendID=@MailSendID", call => Answer.Rows(Data.Table("MailID,BodyText")));
            Server.Query("FROM dbo.MailSend WHERE MailID=@MailID", call => Answer.Rows(Data.Table("TaskID")));

            MailSendDAL dal = new MailSendDAL();
            Assert.Equal(new[] { "", "" }, new[] { dal.GetBodyText(9), dal.GetMailID(9) });
            Assert.Equal(0, dal.GetTaskID(9));
        }

        [Fact]
        public void ATaskAndItsSuggestionsAreCommittedTogetherWithTheNewId()
        {
            Server.Procedure("ProcMailOrderTaskInsert1", TaskInsert, call => new Answer { Outputs = { ["@id"] = 901 } });
            Server.Query("Insert into OrderTaskProductSuggest Values(@TaskId,@ProductCode,@ProductName,@SuitId,@SuitName,@Size,@Remark)", call => Answer.Affected(1));

            // The returned value is the procedure's @id output, 901.
            Assert.Equal(901, AddTask(new List<CsWorkProductSuggest> { new CsWorkProductSuggest { ProductCode = "P01", ProductName = "衬衫", Size = "L" }, new CsWorkProductSuggest { ProductCode = "P02" } }));

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "3", 2012345678L, "尺码", 1, DBNull.Value, 2 }, new[] { "@CategoryID", "@FormCode", "@Problem", "@Level", "@Advice", "@OrderType" }.Select(n => requests[0][n]));
            // Each suggestion insert receives the new task ID as the string "901". An unset SuitId
            // is sent as an empty string.
            Assert.Equal(new object[] { "901", "P01", "衬衫", "", "L" }, new[] { "@TaskId", "@ProductCode", "@ProductName", "@SuitId", "@Size" }.Select(n => requests[1][n]));
            Assert.Equal("P02", requests[2]["@ProductCode"]);
            // The task insert and both suggestion inserts share one transaction, and all three are
            // committed.
            Assert.Single(requests.Select(r => r.TransactionId).Distinct());
            Assert.All(requests, r => Assert.Equal(TransactionOutcome.Committed, r.Outcome));
        }

        [Fact]
        public void AFailedSuggestionRollsTheTaskBack()
        {
            Server.Procedure("ProcMailOrderTaskInsert1", TaskInsert, call => new Answer { Outputs = { ["@id"] = 902 } });
            // Only the suggestion insert fails, with SQL error 8152, after the task insert has
            // already run.
            Server.Query("Insert into OrderTaskProductSuggest", call => Answer.Fail(8152, "String or binary data would be truncated."));

            SqlException error = Assert.Throws<SqlException>(() => AddTask(new List<CsWorkProductSuggest> { new CsWorkProductSuggest { ProductCode = "P01" } }));

            Assert.Equal(8152, error.Number);
            // The exception escapes AddOrderTask. Both the task insert and the failed suggestion
            // are rolled back, and DBConn is no longer in a unit of work afterwards.
            Assert.Equal(2, Server.Requests.Count);
            Assert.All(Server.Requests, r => Assert.Equal(TransactionOutcome.RolledBack, r.Outcome));
            Assert.False(DBConn.IsInUnitOfWork);
        }

        [Fact]
        public void SentAndDeletedListsArePagedForTheSender()
        {
            // Sent lists count first and then page, like the received lists.
            Server.Query("select count(*) from MailSend", call => Answer.Scalar(5));
            Server.Query("from MailSend where", call => Answer.Rows(Data.Table("RowNo,MailSendID", Data.Row(1L, 61))));

            MailSendDAL dal = new MailSendDAL();
            PagingInfo page = new PagingInfo { PageNo = 1, PageSize = 2 };
            Assert.Equal(61, dal.GetMailSend("kf@x.com", page).Tables[0].Rows[0]["MailSendID"]);
            // 5 records at 2 per page rounds up to 3 pages; page 1 covers rows 1 to 2.
            Assert.Equal(new[] { 5, 3 }, new[] { page.Records, page.Pages });
            dal.GetMailSendDeleteList("kf@x.com", new PagingInfo { PageNo = 1, PageSize = 2 });

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("select count(*) from MailSend  where MailFrom='kf@x.com' and MailSendStatus='1'", requests[0].Text);
            Assert.Equal(new object[] { 1, 2 }, new[] { "@FirstRow", "@LastRow" }.Select(n => requests[1][n]));
            // The deleted list uses MailSendStatus '2' where the sent list uses '1'.
            Assert.Equal("select count(*) from MailSend  where MailFrom='kf@x.com' and MailSendStatus='2'", requests[2].Text);
        }

        [Fact]
        public void SearchBuildsItsConditionFromTheGivenFilters()
        {
            Server.Query("select count(*) from MailSend", call => Answer.Scalar(1));
            Server.Query("from MailSend", call => Answer.Rows(Data.Table("RowNo,MailSendID", Data.Row(1L, 61))));

            MailSendDAL dal = new MailSendDAL();
            Assert.Equal(61, dal.MailSendSearch("kf@x.com", "a@b.com", "1", "回'复", "2026-11-01", "2026-11-30", "u01", "u02", new PagingInfo { PageNo = 1, PageSize = 10 }).Rows[0]["MailSendID"]);
            dal.MailSendSearch(" ", " ", " ", " ", "", "2026-11-30", " ", " ", new PagingInfo { PageNo = 1, PageSize = 10 });

            Request[] requests = Server.Requests.ToArray();
            // Filters appear in argument order, and the subject quote is doubled. The seventh and
            // eighth arguments both become CreatePerson conditions.
            Assert.Equal("select count(*) from MailSend  where  MailFrom='kf@x.com' and MailTo='a@b.com' and MailSendStatus='1' and Subject like '%回''复%'"
                + " and CreatePerson='u01' and CreatePerson='u02' and SendDate between '2026-11-01' and  '2026-11-30'", requests[0].Text);
            // Blank filters are skipped, and a date range with an empty start adds nothing, so the
            // second search has no where clause.
            Assert.Equal("select count(*) from MailSend ", requests[2].Text);
        }
    }
}
