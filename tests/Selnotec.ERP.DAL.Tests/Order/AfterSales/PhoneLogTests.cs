/*
 * Checks PhoneLog service records. Records are added, edited, given a result and cancelled through
 * procedures, and one record is viewed through an open SqlDataReader. The log is paged through a
 * procedure whose outputs fill the out counts, and listed by a condition placed after a fixed
 * "where 1=1 and" prefix over View_phonelog. Request checks are positional: r[4] is View, so the
 * paged call is r[5] and the list query is r[6].
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Order.AfterSales;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order.AfterSales
{
    public class PhoneLogTests : StandInTest
    {
        public PhoneLogTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ServiceRecordsAreWrittenViewedPagedAndListed()
        {
            Server.Procedure("ProcPhoneLogInsert2", "@TypeID int, @FormCode bigint, @UserID int, @UserName nvarchar(50), @TrueName nvarchar(50), @Phone nvarchar(50), @Mobile nvarchar(50), "
                + "@Address nvarchar(200), @Postalcode nvarchar(10), @LogText nvarchar(2000), @ByDept nvarchar(50), @ByPeople nvarchar(50), @Result nvarchar(500), @MediaCode nvarchar(20), @SalesType int",
                call => Answer.Affected(1));
            Server.Procedure("ProcPhoneLogUpdate", "@LogID bigint, @Phone nvarchar(50), @Mobile nvarchar(50), @Address nvarchar(200), @Postalcode nvarchar(10), @LogText nvarchar(2000), "
                + "@ByDept nvarchar(50), @ByPeople nvarchar(50), @Result nvarchar(500), @TypeID int, @MediaCode nvarchar(20), @SalesType int", call => Answer.Affected(1));
            Server.Procedure("ProcPhoneLogUpdateResult", "@LogID bigint, @ByDept nvarchar(50), @ByPeople nvarchar(50), @Result nvarchar(500)", call => Answer.Affected(1));
            Server.Procedure("ProcPhoneLogCancel", "@LogID bigint, @ByDept nvarchar(50), @ByPeople nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcPhoneLogView", "@LogID bigint", call => Answer.Rows(Data.Table("LogID,LogText", Data.Row(call["@LogID"], "退货咨询"))));
            Server.Procedure("ProcPhoneLogPagingByCondition", "@Condition nvarchar(4000), @PageSize int, @PageNo int, @Records int output, @Pages int output",
                call => new Answer { Tables = { Data.Table("LogID", Data.Row(7L)) }, Outputs = { ["@Records"] = 21, ["@Pages"] = 3 } });
            Server.Query("from View_phonelog where 1=1 and ", call => Answer.Rows(Data.Table("typename,Formcode", Data.Row("退货", 2012345L))));

            PhoneLog log = new PhoneLog();
            // The null department and person reach the procedure as DBNull.Value, as r[0] shows
            // for @ByDept.
            log.Add(3, 2012345L, 1001, "u1", "张三", "010-1", "139", "路1号", "100000", "退货咨询", null, null, "已答复", "Internal", 1);
            // Edit takes the log id first and the type id and sales type last; r[1] checks 7, 4
            // and 2 in those places.
            log.Edit(7L, "010-2", "138", "路2号", "100001", "改", "财务", "李四", "转财务", 4, "", 2);
            log.EditResult(7L, "财务", "李四", "已退款");
            log.Cancel(7L, "财务", "王五");
            using (SqlDataReader reader = log.View(7L))
            {
                Assert.True(reader.Read());
                Assert.Equal("退货咨询", reader["LogText"]);
            }
            // The condition " TypeID=3" is sent unchanged as @Condition with page size 10 and page
            // 3.
            DataSet page = log.PagingByCondition(" TypeID=3", 10, 3, out int records, out int pages);
            // ListByCondition puts the caller's text straight into the SQL after "where 1=1 and ",
            // so the text must be valid SQL.
            DataSet list = log.ListByCondition("Formcode=2012345");

            Assert.Equal(7L, page.Tables[0].Rows[0]["LogID"]);
            // The record and page counts come from the @Records and @Pages outputs, 21 and 3.
            Assert.Equal(21, records);
            Assert.Equal(3, pages);
            Assert.Equal("退货", list.Tables[0].Rows[0]["typename"]);
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { 3, 2012345L, "退货咨询", System.DBNull.Value, "Internal", 1 }, new[] { "@TypeID", "@FormCode", "@LogText", "@ByDept", "@MediaCode", "@SalesType" }.Select(n => r[0][n]));
            Assert.Equal(new object[] { 7L, "转财务", 4, 2 }, new[] { "@LogID", "@Result", "@TypeID", "@SalesType" }.Select(n => r[1][n]));
            // EditResult sends the log id, department, person and result in that order.
            Assert.Equal(new object[] { 7L, "财务", "李四", "已退款" }, r[2].Parameters.Select(p => p.Value));
            // Cancel sends only the log id, department and person.
            Assert.Equal(new object[] { 7L, "财务", "王五" }, r[3].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { " TypeID=3", 10, 3 }, new[] { "@Condition", "@PageSize", "@PageNo" }.Select(n => r[5][n]));
            // The list statement ends with the condition exactly as passed.
            Assert.EndsWith("where 1=1 and Formcode=2012345", r[6].Text);
        }
    }
}
