/*
 * Checks Notice in four parts. Writes go through procedures and statements, one of them inside a
 * caller's own SqlTransaction. Reads hand back SqlDataReader or DataSet results. PagingForPrint
 * builds a where clause for ProcNoticePagingByCondition. The distribution and allocation pagers
 * count rows in View_NoticeDistribute and then read one page. Every assertion picks requests by
 * call position, so adding or reordering a call shifts the indexes that follow.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Order.AfterSales;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order.AfterSales
{
    public class NoticeTests : StandInTest
    {
        public NoticeTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Every paged procedure here takes this list, with the record and page counts returned as
        /// outputs.
        /// </summary>
        private const string PagingParams = "@Condition nvarchar(4000), @PageSize int, @PageNo int, @Records int output, @Pages int output";

        private static Answer Paged(DataTable table, int records, int pages)
        {
            Answer answer = Answer.Rows(table);
            answer.Outputs["@Records"] = records;
            answer.Outputs["@Pages"] = pages;
            return answer;
        }

        [Fact]
        public void WritesSendTheNoticeValuesAndReadBackTheCodeAndResult()
        {
            Server.Procedure("ProcNoticeInsertEx", "@NoticeCode nvarchar(20) output, @NoticeType tinyint, @FormCode bigint, @UserID int, @HouseCode nvarchar(20), @MoneyType nvarchar(20), "
                + "@CountryID nvarchar(10), @Province nvarchar(50), @City nvarchar(50), @Area nvarchar(50), @Addressee nvarchar(50), @Phone nvarchar(50), @MobilePhone nvarchar(50), "
                + "@Address nvarchar(200), @Postalcode nvarchar(10), @TransferID nvarchar(10), @PaymentTypeID nvarchar(10), @CallBefore bit, @ReceiveTime nvarchar(50), @Remark nvarchar(500), "
                + "@TotalSum decimal(18,2), @AdditionalPrice decimal(18,2), @Maker nvarchar(50), @ReasonID nvarchar(10), @Reason nvarchar(500), @Status int, @RefundType int, @GetType int",
                call => new Answer { Outputs = { ["@NoticeCode"] = "IN0001" } });
            Server.Procedure("ProcNoticeUpdateStatus", "@NoticeCode nvarchar(20), @Status int", call => Answer.Affected(1));
            Server.Procedure("ProcNoticePrint", "@NoticeCode nvarchar(20), @ExpressCompanyID int, @ExpressStation int, @Status int", call => Answer.Affected(1));
            Server.Procedure("ProcNoticeModify2", "@NoticeCode nvarchar(20), @NoticeType int, @Phone nvarchar(50), @MobilePhone nvarchar(50), @GetType int, @RefundType int, "
                + "@ReceiveTime nvarchar(50), @CallBefore bit, @Remark nvarchar(500), @AddiPrice decimal(18,2), @TransferID nvarchar(10)", call => Answer.Affected(1));
            Server.Procedure("ProcNoticeUpdateChangeToReturn", "@NoticeCode nvarchar(20), @Oper nvarchar(50), @IP nvarchar(50), @Result int output", call => new Answer { Outputs = { ["@Result"] = 1 } });
            Server.Procedure("ProcNoticeClearAndAdd", "@FormCode bigint", call => Answer.Affected(1));
            Server.Query("Update Notice set expressCompanyID=@ExpressCompanyID", call => Answer.Affected(2));
            Server.Query("update notice set DeliverMan=@DeliverMan", call => Answer.Affected(1));
            Server.Query("update notice set DistributeStatus=0", call => Answer.Affected(1));

            Notice notice = new Notice();
            // The notice type 2 is checked as a byte because @NoticeType is declared tinyint.
            string code = notice.Add(2, 2012345L, 1001, "BJ01", "", "CN", "北京", "北京市", "朝阳区", "张三", "010-1", "139", "路1号", "100000", "1", "2",
                true, "工作日", "备注", 99.5m, 10m, "admin", "3", "尺码", 11, 1, 0);
            notice.UpdateStatus(code, 12);
            notice.Print(code, 5, 6, 21);
            notice.Modify(code, 2, "010-2", "138", 1, 2, "周末", false, "改", 5m, "3");
            // ModifyChangeToReturn returns the @Result output, which is 1 here.
            int changed = notice.ModifyChangeToReturn(code, "admin", "10.0.0.1");
            // The codes "'IN1', IN2," are split with or without quotes and the empty piece after
            // the trailing comma is dropped. This yields @NoticeCode0 and @NoticeCode1, sent after
            // the express id 8.
            notice.UpdateExpressCompany("'IN1', IN2,", 8);
            notice.UpdateDeliverMan(code, "E01");
            // CancelDeliverMan takes only the code and runs the statement that sets
            // DistributeStatus to 0.
            notice.CancelDeliverMan(code);
            // This Modify overload runs on the caller's connection and transaction. Its request is
            // reported as committed only because tran.Commit runs before disposal.
            using (SqlConnection conn = new SqlConnection(DBConn.ConnString))
            {
                conn.Open();
                using (SqlTransaction tran = conn.BeginTransaction())
                {
                    notice.Modify(2012345L, tran);
                    tran.Commit();
                }
            }

            Assert.Equal("IN0001", code);
            Assert.Equal(1, changed);
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new[] { "ProcNoticeInsertEx", "ProcNoticeUpdateStatus", "ProcNoticePrint", "ProcNoticeModify2", "ProcNoticeUpdateChangeToReturn" }, r.Take(5).Select(x => x.Text));
            Assert.Equal(new object[] { (byte)2, 2012345L, 1001, "BJ01", true, 99.5m, 10m, 11, 1, 0 },
                new[] { "@NoticeType", "@FormCode", "@UserID", "@HouseCode", "@CallBefore", "@TotalSum", "@AdditionalPrice", "@Status", "@RefundType", "@GetType" }.Select(n => r[0][n]));
            Assert.Equal(new object[] { "IN0001", 12 }, new[] { "@NoticeCode", "@Status" }.Select(n => r[1][n]));
            Assert.Equal(new object[] { 5, 6, 21 }, new[] { "@ExpressCompanyID", "@ExpressStation", "@Status" }.Select(n => r[2][n]));
            Assert.Equal(new object[] { "138", 5m, "3" }, new[] { "@MobilePhone", "@AddiPrice", "@TransferID" }.Select(n => r[3][n]));
            Assert.Equal("10.0.0.1", r[4]["@IP"]);
            // r[5] is UpdateExpressCompany, whose codes become a parameter list in the statement.
            Assert.Contains("NoticeCode in (@NoticeCode0,@NoticeCode1)", r[5].Text);
            Assert.Equal(new object[] { 8, "IN1", "IN2" }, r[5].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "E01", "IN0001" }, r[6].Parameters.Select(p => p.Value));
            Assert.Equal("IN0001", r[7]["@NoticeCode"]);
            Assert.Equal("ProcNoticeClearAndAdd", r[8].Text);
            Assert.Equal(2012345L, r[8]["@FormCode"]);
            Assert.Equal(TransactionOutcome.Committed, r[8].Outcome);
        }

        [Fact]
        public void ReadsHandBackWhatTheProceduresAnswer()
        {
            // The answer echoes the sent code, so the reader shows which @NoticeCode arrived.
            Server.Procedure("ProcNoticeView", "@NoticeCode nvarchar(20)", call => Answer.Rows(Data.Table("NoticeCode,FormCode", Data.Row(call["@NoticeCode"], 2012345L))));
            Server.Procedure("ProcNoticeSelectPrintedByFormCode", "@FormCode bigint", call => Answer.Rows(Data.Table("NoticeCode", Data.Row("IN1"), Data.Row("IN2"))));
            Server.Procedure("ProcNoticeSelectLatestByOrder", "@FormCode bigint, @NoticeType int", call => Data.One("NoticeCode", "IN3"));
            Server.Procedure("ProcNoticeSelectByNewFormCode", "@Index int, @NewFormCode bigint", call => Data.One("NoticeCode", "IN4"));
            Server.Procedure("ProcNoticePagingByCondition", PagingParams, call => Paged(Data.Table("NoticeCode", Data.Row("IN5")), 41, 3));
            // Only IN1 has express company 9; any other code gets 0.
            Server.Query("select isnull(ExpressCompanyId,0) from Notice where NoticeCode=@NoticeCode", call => Answer.Scalar(call["@NoticeCode"].Equals("IN1") ? 9 : 0));

            Notice notice = new Notice();
            // View and GetByFormCode return open readers, so each is disposed before the next
            // call.
            using (SqlDataReader reader = notice.View("IN1"))
            {
                Assert.True(reader.Read());
                Assert.Equal(2012345L, reader["FormCode"]);
            }
            Assert.Equal(2, notice.ListPrintedByFormCode(2012345L).Tables[0].Rows.Count);
            using (SqlDataReader reader = notice.GetByFormCode(2012345L, 2))
            {
                Assert.True(reader.Read());
                Assert.Equal("IN3", reader["NoticeCode"]);
            }
            Assert.Equal("IN4", notice.GetByNewFormCode(1, 2099999L).Tables[0].Rows[0]["NoticeCode"]);
            DataSet page = notice.PagingByCondition(" where Status=11", 20, 2, out int records, out int pages);
            Assert.Equal("IN5", page.Tables[0].Rows[0]["NoticeCode"]);
            Assert.Equal(41, records);
            Assert.Equal(3, pages);
            Assert.Equal(9, notice.GetExpressCompanyIdByNoticeNo("IN1"));

            Request[] r = Server.Requests.ToArray();
            Assert.Equal("IN1", r[0]["@NoticeCode"]);
            // r[1] is ListPrintedByFormCode, so the reader call with form code and type is r[2].
            Assert.Equal(new object[] { 2012345L, 2 }, new[] { "@FormCode", "@NoticeType" }.Select(n => r[2][n]));
            Assert.Equal(new object[] { 1, 2099999L }, new[] { "@Index", "@NewFormCode" }.Select(n => r[3][n]));
            // The condition reaches @Condition exactly as given, with page size 20 and page 2.
            Assert.Equal(new object[] { " where Status=11", 20, 2 }, new[] { "@Condition", "@PageSize", "@PageNo" }.Select(n => r[4][n]));
        }

        [Fact]
        public void PagingForPrintBuildsItsConditionFromTheGivenCriteria()
        {
            Server.Procedure("ProcNoticePagingByCondition", PagingParams, call => Paged(Data.Table("NoticeCode", Data.Row("IN1")), 1, 1));
            Notice notice = new Notice();
            // PagingForPrint writes the returned record and page counts back into this PagingInfo.
            PagingInfo page = new PagingInfo { PageNo = 1, PageSize = 10 };
            DateTime day = new DateTime(2026, 12, 1);

            // Single quotes in the house code and notice code are doubled inside the condition, so
            // B'J becomes B''J and IN'1 becomes IN''1.
            notice.PagingForPrint("B'J", "IN'1", 2012345L, 5, day, day, true, page);
            // With a null notice code and a nonzero form code, the condition ends with the form
            // code instead.
            notice.PagingForPrint("BJ", null, 2012345L, 5, day, day, true, page);
            // An empty notice code, form code 0, express 0 and a false flag add none of those
            // parts. The condition ends with IsDistribute=1 followed by GetType=1.
            notice.PagingForPrint("BJ", "", 0, 0, day, day, false, page);
            // Express 5 matches that company or any company whose ParentID is 5. The dates add a
            // datediff test, and with no code or form code the condition ends with GetType=1.
            notice.PagingForPrint("BJ", null, 0, 5, day, day, true, page);

            // Every request here is the paging procedure, so each @Condition is one call's clause
            // in order.
            string[] where = Server.Requests.Select(x => (string)x["@Condition"]).ToArray();
            Assert.All(where, w => Assert.Contains("where (Status=11 or Status=21) and HouseCode='", w));
            Assert.Contains("HouseCode='B''J'", where[0]);
            Assert.EndsWith(" and NoticeCode='IN''1'", where[0]);
            Assert.EndsWith(" and Formcode=2012345", where[1]);
            Assert.EndsWith("IsDistribute=1  and GetType=1", where[2]);
            Assert.Contains(" and (ExpressCompanyID=5 or (ExpressCompanyID in (select ExpressCompanyID from ExpressCompany where ParentID=5)))", where[3]);
            Assert.Contains(" and datediff(d,'", where[3]);
            Assert.EndsWith(" and GetType=1", where[3]);
            Assert.Equal(1, page.Records);
            Assert.Equal(1, page.Pages);
        }

        [Fact]
        public void DistributionPagesCountTheViewAndReadOnePageOfDistinctColumnsOrGiveNullWhenEmpty()
        {
            // The row answer reads this variable when called, so setting it to 0 later makes the
            // last page read empty.
            int rows = 2;
            // Every count query answers 25 whatever its condition.
            Server.Query("select count(*) from View_NoticeDistribute", call => Answer.Scalar(25));
            // RowNo values 1..rows come back as long, mirroring what a row-number column returns.
            Server.Query("from View_NoticeDistribute", call => Answer.Rows(Data.Table("RowNo,NoticeCode", Enumerable.Range(1, rows).Select(i => Data.Row((long)i, "IN" + i)).ToArray())));
            Notice notice = new Notice();
            PagingInfo page = new PagingInfo { PageNo = 3, PageSize = 10 };
            DateTime day = new DateTime(2026, 12, 1);

            // Each pager sends a count and then a page read, so even request indexes are counts
            // and odd ones are page reads.
            DataTable table = notice.PagingForDistribute(2012345L, "B'J", day, day, true, 5, true, page);
            notice.PagingForDistribute(0, "BJ", day, day, true, 5, false, page);
            notice.PagingForDistribute(0, "BJ", day, day, false, 0, false, page);
            notice.PagingForAllocate(day, day, 7, page);
            notice.PagingForAllocate(day, day, 0, page);
            notice.PagingAllocated(day, day, 7, "E'1", page);
            // With no page rows the count is still 25, showing the null result depends on the page
            // read and not on the count.
            rows = 0;
            DataTable empty = notice.PagingAllocated(day, day, 0, null, page);

            Assert.Equal("IN2", table.Rows[1]["NoticeCode"]);
            // PagingAllocated returns null rather than an empty table when the page read has no
            // rows.
            Assert.Null(empty);
            Assert.Equal(25, page.Records);
            // 25 records at page size 10 give 3 pages, because 25 / 10 rounds up to 3.
            Assert.Equal(3, page.Pages);
            Request[] r = Server.Requests.ToArray();
            // Page 3 of size 10 reads rows 21 to 30: (3 - 1) * 10 + 1 = 21 and 3 * 10 = 30.
            Assert.Equal(new object[] { 21, 30 }, r[1].Parameters.Select(p => p.Value));
            string[] counts = r.Where((x, i) => i % 2 == 0).Select(x => x.Text).ToArray();
            // With a form code, the date and express parts are left out; only spaces sit between
            // HouseCode and IsDistribute=1 before FormCode is appended. The quote in B'J is
            // doubled.
            Assert.EndsWith("HouseCode='B''J'   and IsDistribute=1 and FormCode=2012345", counts[0]);
            // The last flag false gives IsDistribute=0. The date flag true adds datediff on
            // UpdateTime, and express 5 adds the company or its children.
            Assert.Contains("IsDistribute=0 and datediff(d,UpdateTime,'", counts[1]);
            Assert.Contains(" and ( ExpressCompanyID=5 or ExpressCompanyID in (select ExpressCompanyID from ExpressCompany where ParentID=5))", counts[1]);
            // With the date flag false and express 0, the condition ends at IsDistribute=0.
            Assert.EndsWith("IsDistribute=0", counts[2]);
            // PagingForAllocate takes status 0 or 2, plus the express company when it is nonzero.
            Assert.Contains("( DistributeStatus=0 or  DistributeStatus=2 )  and ExpressCompanyID=7", counts[3]);
            Assert.EndsWith("DistributeStatus=2 ) ", counts[4]);
            // PagingAllocated takes status 1, then the express company and deliverer when given,
            // with the quote in E'1 doubled.
            Assert.Contains("DistributeStatus=1  and ExpressCompanyID=7 and DeliverMan='E''1'", counts[5]);
            Assert.EndsWith("DistributeStatus=1 ", counts[6]);
            // Each page read's text names CreateTime exactly once.
            Assert.All(r.Where((x, i) => i % 2 == 1), x => Assert.Single(System.Text.RegularExpressions.Regex.Matches(x.Text, "CreateTime")));
        }
    }
}
