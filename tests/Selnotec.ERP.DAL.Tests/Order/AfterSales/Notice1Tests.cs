/*
 * Checks Notice1, which adds an after-sales notice and gets its code from an output parameter. It
 * also edits a notice as header update, detail clear and line insert, reads notices and statuses,
 * pages by a condition, and changes status and express company. DeclareEdit scripts the three edit
 * procedures, optionally making the line insert fail with SQL error 547, and Edit runs those steps
 * in that order. The second test runs Edit inside a unit of work to show the three requests share
 * one transaction that commits on Complete or rolls back when the insert throws.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Order.AfterSales;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order.AfterSales
{
    public class Notice1Tests : StandInTest
    {
        public Notice1Tests(StandInFixture fixture) : base(fixture)
        {
        }

        private const string NoticeParams = "@NoticeCode nvarchar(20), @FormCode bigint, @UserID int, @HouseCode nvarchar(20), @CountryID nvarchar(10), @Province nvarchar(50), @City nvarchar(50), "
            + "@Area nvarchar(50), @Addressee nvarchar(50), @Phone nvarchar(50), @MobilePhone nvarchar(50), @Address nvarchar(200), @CallBefore bit, @ReceiveTime nvarchar(50), "
            + "@Remark nvarchar(500), @Maker nvarchar(50), @ReasonID nvarchar(10), @Reason nvarchar(500), @Status int";

        /// <summary>
        /// When lineFails is true, ProcNoticeDetailInsert3 answers with SQL error 547 instead of
        /// one affected row.
        /// </summary>
        private void DeclareEdit(bool lineFails)
        {
            Server.Procedure("ProcNoticeUpdate", NoticeParams + ", @ExpressID int", call => Answer.Affected(1));
            Server.Procedure("ProcNoticeDetailClear", "@NoticeCode nvarchar(20)", call => Answer.Affected(2));
            Server.Procedure("ProcNoticeDetailInsert3", "@NoticeCode nvarchar(20), @ProductCode nvarchar(20), @SuitCode nvarchar(20), @SuitRowNo int, @ProductName nvarchar(100), "
                + "@Unit nvarchar(10), @Amount int, @SellPrice decimal(18,2), @Size nvarchar(20), @Remark nvarchar(500), @ReasonID nvarchar(10)",
                call => lineFails ? Answer.Fail(547, "The INSERT statement conflicted with the FOREIGN KEY constraint.") : Answer.Affected(1));
        }

        private static void Edit(Notice1 notice)
        {
            // The last two arguments, 31 and 8, are the status and the express id; requests[1]
            // checks 8 as @ExpressID.
            notice.UpdateNoticeInfo("IN0001", 2012345L, 1001, "BJ01", "CN", "北京", "北京市", "朝阳区", "张三", "010-1", "139", "路1号", true, "周末", "改", "admin", "3", "补发", 31, 8);
            notice.DeleteNoticeDetailByNoticeId("IN0001");
            notice.AddNoticeDetail("IN0001", "P001", "", 1, "衬衫", "件", 2, 99.5m, "L", "", "3");
        }

        [Fact]
        public void NoticesAreWrittenAndReadThroughTheirProceduresAndStatements()
        {
            // The @NoticeCode output "IN0001" is the code that AddNotice returns.
            Server.Procedure("ProcNoticeInsertEx3", NoticeParams.Replace("@NoticeCode nvarchar(20)", "@NoticeCode nvarchar(20) output"), call => new Answer { Outputs = { ["@NoticeCode"] = "IN0001" } });
            DeclareEdit(false);
            Server.Query("select ns.Status,ns.StatusName from dbo.NoticeStatus", call => Answer.Rows(Data.Table("Status,StatusName", Data.Row(31, "待审核"))));
            Server.Procedure("ProcNoticeSelectByNoticeId", "@NoticeId nvarchar(20)", call => Answer.Rows(Data.Table("NoticeCode", Data.Row("IN0001")), Data.Table("ProductCode", Data.Row("P001"))));
            Server.Procedure("ProcNoticeDetailSelectByNoticeId", "@NoticeId nvarchar(20)", call => Data.One("ProductCode", "P001"));
            Server.Procedure("ProcNoticeSelectByOrderId", "@OrderId bigint", call => Data.One("NoticeCode", "IN0001"));
            Server.Procedure("ProcNoticeSelectByCondition", "@Condition nvarchar(4000)", call => Data.One("NoticeCode", "IN0001"));
            Server.Procedure("ProcNoticeSelectPagingByCondition", "@Condition nvarchar(4000), @PageSize int, @PageNo int, @Records int output, @Pages int output",
                call => new Answer { Tables = { Data.Table("NoticeCode", Data.Row("IN0002")) }, Outputs = { ["@Records"] = 12, ["@Pages"] = 2 } });
            Server.Query("update notice set Status = @Status where NoticeCode = @NoticeCode", call => Answer.Affected(1));
            Server.Query("update notice set ExpressCompanyID = @ExpressCompanyID,Status = 36", call => Answer.Affected(1));

            Notice1 notice = new Notice1();
            string code = notice.AddNotice(2012345L, 1001, "BJ01", "CN", "北京", "北京市", "朝阳区", "张三", "010-1", "139", "路1号", true, "周末", "", "admin", "3", "补发", 31);
            Edit(notice);
            Assert.Equal("待审核", notice.GetAllStatusOfNotice().Tables[0].Rows[0]["StatusName"]);
            Assert.Equal(2, notice.GetNoticeByNoticeId(code).Tables.Count);
            Assert.Equal("P001", notice.GetNoticeDetailByNoticeId(code).Tables[0].Rows[0]["ProductCode"]);
            Assert.Equal("IN0001", notice.GetNoticeByOrderId(2012345L).Tables[0].Rows[0]["NoticeCode"]);
            Assert.Single(notice.GetNoticeByCondition(" where Status=31").Tables[0].Rows);
            // The paging outputs 12 and 2 come back through the records and pages out parameters.
            DataSet page = notice.GetNoticeByCondition(" where Status=31", 10, 2, out int records, out int pages);
            notice.UpdateNoticeStatus(code, 32);
            // DeleteNoticeByNoticeId sends status -1 through the same status statement as
            // UpdateNoticeStatus, as r[11] shows.
            notice.DeleteNoticeByNoticeId(code, -1);
            notice.ChangeNoticeExpressCompany(code, 9);

            Assert.Equal("IN0001", code);
            Assert.Equal("IN0002", page.Tables[0].Rows[0]["NoticeCode"]);
            Assert.Equal(12, records);
            Assert.Equal(2, pages);
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new[] { "ProcNoticeInsertEx3", "ProcNoticeUpdate", "ProcNoticeDetailClear", "ProcNoticeDetailInsert3" }, r.Take(4).Select(x => x.Text));
            // AddNotice is r[0], and its arguments land on the named parameters, including the
            // bool as @CallBefore.
            Assert.Equal(new object[] { 2012345L, 1001, true, "补发", 31 }, new[] { "@FormCode", "@UserID", "@CallBefore", "@Reason", "@Status" }.Select(n => r[0][n]));
            Assert.Equal(new object[] { "IN0001", 8 }, new[] { "@NoticeCode", "@ExpressID" }.Select(n => r[1][n]));
            Assert.Equal(new object[] { "IN0001", 2, 99.5m }, new[] { "@NoticeCode", "@Amount", "@SellPrice" }.Select(n => r[3][n]));
            // r[7] is GetNoticeByOrderId; requests 4 to 6 are the status list and the two by-code
            // reads.
            Assert.Equal(2012345L, r[7]["@OrderId"]);
            Assert.Equal(new object[] { 32, -1 }, new[] { r[10], r[11] }.Select(x => x["@Status"]));
            // ChangeNoticeExpressCompany sends the express id first and the code second, with
            // status 36 written into the statement text.
            Assert.Equal(new object[] { 9, "IN0001" }, r[12].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void AnEditInsideAUnitOfWorkCommitsOrRollsBackTheHeaderTheClearAndTheLinesTogether()
        {
            DeclareEdit(false);
            // The Notice1 created inside the using block is not handed the unit of work, yet its
            // calls share one transaction, so it joins the current unit of work.
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                Edit(new Notice1());
                uow.Complete();
            }
            // One transaction id across all three requests, each committed, means the header, the
            // clear and the line are written together.
            Assert.Equal(3, Server.Requests.Count);
            Assert.Single(Server.Requests.Select(x => x.TransactionId).Distinct());
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));

            // Clearing here lets the second run's request list start empty.
            Server.Clear();
            DeclareEdit(true);
            // The 547 error from AddNoticeDetail surfaces as a SqlException and skips Complete.
            // Disposing the unit of work then rolls back.
            Assert.Throws<SqlException>(() =>
            {
                using (IUnitOfWork uow = Data.UnitOfWork())
                {
                    Edit(new Notice1());
                    uow.Complete();
                }
            });
            // All three statements were sent before the failure, and all of them are reported as
            // rolled back.
            Assert.Equal(new[] { "ProcNoticeUpdate", "ProcNoticeDetailClear", "ProcNoticeDetailInsert3" }, Server.Requests.Select(x => x.Text));
            Assert.Single(Server.Requests.Select(x => x.TransactionId).Distinct());
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));
        }
    }
}
