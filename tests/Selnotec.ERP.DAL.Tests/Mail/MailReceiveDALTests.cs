/*
 * Checks MailReceiveDAL: storing received mails, mapping a row to a MailReceive model, moving
 * mails between boxes, reports, paged owner lists and the filtered search. Each test registers
 * answers on Server, keyed by procedure name and signature or by a fragment of query text. It then
 * runs the DAL and inspects Server.Requests in the order the calls were made. Several methods
 * write values into the SQL text, so the tests assert on exact text, including doubled single
 * quotes, as well as on parameters.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Mail;
using Selnotec.ERP.Model.Mail;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Mail
{
    public class MailReceiveDALTests : StandInTest
    {
        public MailReceiveDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        private const string Insert = "@MailID int output, @MailTo varchar(100), @MaiFrom varchar(100), @Subject nvarchar(200), @SendDate datetime, @BodyText nvarchar(max), @MailStatus varchar(2), @CreatePerson varchar(50), @MessageID varchar(200)";
        /// <summary>
        /// Columns of the MailReceive row that GetMailReceiveModel maps. The test row fills them in
        /// this order, with nulls for DeleteTime and ForeverDeleteTime.
        /// </summary>
        private const string Columns = "MailID,MailTo,MaiFrom,Subject,SendDate,BodyText,MailStatus,BackSign,BackNumber,BackTime,AllocateTime,DeleteTime,ForeverDeleteTime,HandledTime,HandledPerson,HandledPersonName,CreateTime,CreatePerson";

        [Fact]
        public void StoresAMailGivingItsNewIdAndReadsItBack()
        {
            Server.Procedure("ProcMailInsert", Insert, call => new Answer { Outputs = { ["@MailID"] = 501 } });
            Server.Procedure("ProcMailInsert1", Insert, call => new Answer { Outputs = { ["@MailID"] = 502 } });
            DateTime sent = new DateTime(2026, 12, 1, 9, 30, 0);
            Server.Query("select * from MailReceive  where MailID=@MailID", call => Answer.Rows(Data.Table(Columns,
                Data.Row(501, "kf@x.com", "a@b.com", "退货", sent, "正文", 2, 1, 3, sent, sent, null, null, sent.AddHours(1), "u01", "王五", sent, "sys"))));

            MailReceiveDAL dal = new MailReceiveDAL();
            // The send date is passed as text and reaches the procedure as a DateTime. Each insert
            // returns its @MailID output, here 501 and 502.
            Assert.Equal(501, dal.AddMailReceive(0, "kf@x.com", "a@b.com", "退货", "2026-12-01 09:30", "正文", "1", "sys", "<m1@b.com>"));
            Assert.Equal(502, dal.AddMailReceive1(0, "kf@x.com", "a@b.com", "退货", "2026-12-01 09:30", "正文", "1", "sys", "<m2@b.com>"));
            MailReceive mail = dal.GetMailReceiveModel(501);
            // MailStatus and BackNumber come back as the ints 2 and 3 because the model is read
            // only from the stubbed row, not from what was inserted.
            Assert.Equal(new object[] { 501, "a@b.com", 2, 3, "王五", "sys" }, new object[] { mail.MailID, mail.MaiFrom, mail.MailStatus, mail.BackNumber, mail.HandledPersonName, mail.CreatePerson });
            Assert.Equal(sent.AddHours(1), mail.HandledTime);
            // A null DeleteTime column maps to DateTime.MinValue rather than leaving the field
            // unset.
            Assert.Equal(DateTime.MinValue, mail.DeleteTime);
            Assert.Equal("正文", dal.GetBodyText(501));

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "kf@x.com", "a@b.com", sent, "1", "<m1@b.com>" }, new[] { "@MailTo", "@MaiFrom", "@SendDate", "@MailStatus", "@MessageID" }.Select(n => requests[0][n]));
            Assert.Equal("<m2@b.com>", requests[1]["@MessageID"]);
            // Requests 2 and 3 are the model read and the body read, and both send the mail ID as
            // an int.
            Assert.Equal(new object[] { 501, 501 }, new[] { requests[2]["@MailID"], requests[3]["@MailID"] });
        }

        [Fact]
        public void AMissingMailGivesNullAndAnEmptyBody()
        {
            // One fragment answers both reads with an empty table, so the model comes back null
            // and the body text as an empty string.
            Server.Query("from MailReceive", call => Answer.Rows(Data.Table(Columns)));

            Assert.Null(new MailReceiveDAL().GetMailReceiveModel(9));
            Assert.Equal("", new MailReceiveDAL().GetBodyText(9));
        }

        [Fact]
        public void MovesAMailBetweenItsBoxes()
        {
            foreach (string name in new[] { "ProcMailDelete", "ProcMailForeverDelete", "ProcMailRestore", "ProcMailBack" })
            {
                // The four box moves share one signature: the mail ID plus the acting user's code
                // and name.
                Server.Procedure(name, "@MailID int, @UserCode varchar(50), @UserName nvarchar(50)", call => Answer.Affected(1));
            }
            Server.Procedure("ProcMailAllocate", "@MailID int, @UserCode varchar(50), @UserName nvarchar(50), @AllocatePerson varchar(50), @AllocatePersonName nvarchar(50)", call => Answer.Affected(1));

            MailReceiveDAL dal = new MailReceiveDAL();
            dal.DeleteMailReceive(501, "u01", "王五");
            dal.ForeverDeleteMailReceive(502, "u01", "王五");
            dal.RestoreMailReceive(503, "u01", "王五");
            dal.AllocateMailReceive(504, "u01", "王五", "u02", "赵六");
            dal.BackMailReceive(505, "u02", "赵六");

            Request[] requests = Server.Requests.ToArray();
            // Each box move issues exactly one procedure call, so the request order mirrors the
            // call order above.
            Assert.Equal(new[] { "ProcMailDelete", "ProcMailForeverDelete", "ProcMailRestore", "ProcMailAllocate", "ProcMailBack" }, requests.Select(r => r.Text));
            Assert.Equal(new object[] { 501, 502, 503, 504, 505 }, requests.Select(r => r["@MailID"]));
            // Allocation sends the acting user and the person the mail is allocated to as separate
            // parameters.
            Assert.Equal(new object[] { "u01", "王五", "u02", "赵六" }, new[] { "@UserCode", "@UserName", "@AllocatePerson", "@AllocatePersonName" }.Select(n => requests[3][n]));
            Assert.Equal("赵六", requests[4]["@UserName"]);
        }

        [Fact]
        public void ReportsStatusesAndDepartments()
        {
            Server.Query("select MessageID from MailLoaded(NOLOCK)", call => Data.One("MessageID", "<m1@b.com>"));
            // The status list unions the MailReceiveStatus codes with other codes prefixed by '6',
            // which is why the stub answers a "61" status ID.
            Server.Query("WHERE CodeType='MailReceiveStatus' UNION SELECT '6'+CodeNo", call => Answer.Rows(Data.Table("StatusID,StatusName", Data.Row("61", "已发送"))));
            Server.Procedure("ProcMailStatByTime", "@Begin datetime, @End datetime, @HandlePerson varchar(50), @CreatePerson varchar(50), @MailFrom varchar(100)", call => Data.One("Total", 7));
            Server.Procedure("ProcMailStatDetailByTime", "@Begin datetime, @End datetime, @HandledPerson varchar(50), @HandledPerson1 varchar(50), @MailFrom varchar(100)", call => Data.One("Total", 3));
            // Matched on the start of the scalar function call, because the DAL writes its
            // arguments into the SQL text rather than into parameters.
            Server.Query("SELECT dbo.MailDeliverCount(", call => Data.One("count", 4));
            Server.Procedure("ProcMailDeptSelect", "", call => Data.One("DeptNo", "D01"));
            Server.Procedure("ProcMailEmployeeSelect", "@DeptNo varchar(20)", call => Data.One("UserCode", "u01"));

            MailReceiveDAL dal = new MailReceiveDAL();
            DateTime begin = new DateTime(2026, 11, 1), end = new DateTime(2026, 11, 30);
            Assert.Equal("<m1@b.com>", dal.GetMessageID().Rows[0]["MessageID"]);
            Assert.Equal("61", dal.GetMailStatus().Rows[0]["StatusID"]);
            Assert.Equal(7, dal.MailStatByTime(begin, end, "u01", "sys", "a@b.com").Rows[0]["Total"]);
            Assert.Equal(3, dal.MailStatDetailByTime(begin, end, "u01", "u02", "a@b.com").Rows[0]["Total"]);
            // The count column comes back as the string "4".
            Assert.Equal("4", dal.MailDeliverCount(begin, end, "O'Neil"));
            Assert.Equal("D01", dal.GetMailDept().Rows[0]["DeptNo"]);
            Assert.Equal("u01", dal.GetMailEmployee("D01").Rows[0]["UserCode"]);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { begin, end, "u01", "sys", "a@b.com" }, new[] { "@Begin", "@End", "@HandlePerson", "@CreatePerson", "@MailFrom" }.Select(n => requests[2][n]));
            Assert.Equal("u02", requests[3]["@HandledPerson1"]);
            // Request 4 is the delivery count; the name is written into the function call with its
            // single quote doubled.
            Assert.EndsWith(",'O''Neil') as count", requests[4].Text);
            // Request 5 is the parameterless department list, so the employee query sits at index
            // 6.
            Assert.Equal("D01", requests[6]["@DeptNo"]);
        }

        [Fact]
        public void InboxBinAndAllocatedListsArePagedForTheirOwner()
        {
            // Each paged list first runs a count and then a row_number query, so every list makes
            // two requests.
            Server.Query("select count(*) from MailReceive", call => Answer.Scalar(45));
            Server.Query("from MailReceive where", call => Answer.Rows(Data.Table("RowNo,MailID", Data.Row(21L, 521))));

            MailReceiveDAL dal = new MailReceiveDAL();
            PagingInfo page = new PagingInfo { PageNo = 2, PageSize = 20 };
            Assert.Equal(521, dal.GetMailReceive("kf@x.com", page).Tables[0].Rows[0]["MailID"]);
            // Paging writes the totals back into the PagingInfo: 45 records at 20 per page rounds
            // up to 3 pages.
            Assert.Equal(new[] { 45, 3 }, new[] { page.Records, page.Pages });
            dal.GetMailDeleteList("O'kf@x.com", new PagingInfo { PageNo = 1, PageSize = 20 });
            dal.GetMailAllocateList("u02", new PagingInfo { PageNo = 1, PageSize = 20 });

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("select count(*) from MailReceive  where MailTo='kf@x.com' and MailStatus='1'", requests[0].Text);
            // The inbox filter is the owner's MailTo with MailStatus '1', ordered by SendDate
            // descending, and each row carries its attachment count.
            Assert.Contains("row_number() over( order by SendDate desc) as RowNo, *,dbo.MailAttachCount(MailID) AS MailAttachCount from MailReceive  where MailTo='kf@x.com' and MailStatus='1'", requests[1].Text);
            // For page 2 of size 20, the row window is (2-1)*20+1 = 21 through 2*20 = 40.
            Assert.Equal(new object[] { 21, 40 }, new[] { "@FirstRow", "@LastRow" }.Select(n => requests[1][n]));
            // The bin list uses status '3' and doubles the quote in the owner address. Request 4
            // is the allocated list's count, filtered by AllocatePerson and status '2'.
            Assert.EndsWith("where MailTo='O''kf@x.com' and MailStatus='3'", requests[2].Text);
            Assert.EndsWith("where AllocatePerson='u02' and MailStatus='2'", requests[4].Text);
        }

        [Fact]
        public void SearchBuildsItsConditionFromTheGivenFilters()
        {
            // The search counts over View_Mail before paging, so the count queries sit at requests
            // 0, 2 and 4.
            Server.Query("select count(*) from View_Mail(nolock)", call => Answer.Scalar(1));
            Server.Query("from View_Mail(nolock)", call => Answer.Rows(Data.Table("RowNo,MailID", Data.Row(1L, 501))));

            MailReceiveDAL dal = new MailReceiveDAL();
            Assert.Equal(501, dal.MailReceiveSearch("kf@x.com", "a@b.com", "2", "退'货", "2026-11-01", "2026-11-30", "u01", 1, new PagingInfo { PageNo = 1, PageSize = 10 }).Rows[0]["MailID"]);
            dal.MailReceiveSearch(" ", " ", " ", " ", "2026-11-01", "", " ", 0, new PagingInfo { PageNo = 1, PageSize = 10 });
            dal.MailReceiveSearch("", "", "", "", "", "", "", 2, new PagingInfo { PageNo = 1, PageSize = 10 });

            Request[] requests = Server.Requests.ToArray();
            // Every non-blank filter adds one condition. The second address matches sender,
            // recipient or Bcc, the subject becomes a LIKE with its quote doubled, and the dates
            // form a BETWEEN. The final argument 1 adds MailSendID=0.
            Assert.Equal("select count(*) from View_Mail(nolock)  where  MailAddress='kf@x.com' and (MailFrom='a@b.com' or MailTo='a@b.com' or Bcc='a@b.com') and MailStatus='2'"
                + " and Subject like '%退''货%' and SendDate between '2026-11-01' and  '2026-11-30' and HandledPerson='u01' and MailSendID=0", requests[0].Text);
            // Whitespace-only filters are skipped and a date range needs both ends. A final
            // argument of 0 adds no MailSendID condition, so this search has no where clause at
            // all.
            Assert.Equal("select count(*) from View_Mail(nolock) ", requests[2].Text);
            // With every filter empty, the final argument 2 alone adds MailSendID>0.
            Assert.Equal("select count(*) from View_Mail(nolock)  where  MailSendID>0", requests[4].Text);
        }
    }
}
