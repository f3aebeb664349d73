/*
 * Checks MailTemplateDAL's insert, update, delete and lookup calls. It also shows that the
 * name-or-content search and the category filter add their where clause only when a value is
 * given. Requests are read back from Server in call order.
 */
using System.Linq;
using Selnotec.ERP.DAL.Mail;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Mail
{
    public class MailTemplateDALTests : StandInTest
    {
        public MailTemplateDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AddsEditsDeletesAndReadsTemplates()
        {
            Server.Procedure("ProcMailTemplateInsert", "@TemplateName nvarchar(100), @TemplateContent nvarchar(max), @CategoryID int", call => Answer.Affected(1));
            Server.Procedure("ProcMailTemplateUpdate", "@TemplateID int, @TemplateName nvarchar(100), @TemplateContent nvarchar(max), @CategoryID int", call => Answer.Affected(1));
            Server.Procedure("ProcMailTemplateDelete", "@TemplateID int", call => Answer.Affected(1));
            Server.Query("select * from MailTemplate where TemplateID=@TemplateID", call => Answer.Rows(Data.Table("TemplateID,TemplateContent", Data.Row(5, "您好"))));

            MailTemplateDAL dal = new MailTemplateDAL();
            dal.MailTemplateAdd("退款", "您好", 12);
            dal.MailTemplateUpdate(5, "退款通知", "您好!", 12);
            dal.MailTemplateDelete(5);
            Assert.Equal("您好", dal.SearchMailTemplate(5).Tables[0].Rows[0]["TemplateContent"]);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "退款", "您好", 12 }, new[] { "@TemplateName", "@TemplateContent", "@CategoryID" }.Select(n => requests[0][n]));
            Assert.Equal(new object[] { 5, "退款通知", "您好!", 12 }, new[] { "@TemplateID", "@TemplateName", "@TemplateContent", "@CategoryID" }.Select(n => requests[1][n]));
            // Requests 2 and 3 are the delete and the lookup, both keyed by the same template ID.
            Assert.Equal(5, requests[2]["@TemplateID"]);
            Assert.Equal(5, requests[3]["@TemplateID"]);
        }

        [Fact]
        public void ListsSearchAndCategoryFilterApplyOnlyWhenGiven()
        {
            // Answers both the plain list and a search given only whitespace, which issues the
            // same text.
            Server.Query("select TemplateID,TemplateName from MailTemplate", call => Answer.Rows(Data.Table("TemplateID,TemplateName", Data.Row(5, "退款"))));
            Server.Query("select a.*,b.CategoryName from MailTemplate a LEFT JOIN MailTemplateType b ON a.CategoryID=b.CateGoryID", call => Answer.Rows(Data.Table("TemplateID,CategoryName", Data.Row(5, null))));

            MailTemplateDAL dal = new MailTemplateDAL();
            Assert.Equal("退款", dal.GetMailTemplate().Tables[0].Rows[0]["TemplateName"]);
            // A whitespace-only term counts as no term, so request 1 is the unfiltered list.
            dal.SearchMailTemplateByNameOrContent(" ");
            dal.SearchMailTemplateByNameOrContent("退");
            // The LEFT JOIN leaves CategoryName null for a template without a category, and it
            // reaches the DataSet as DBNull.Value. Category 0 adds no filter.
            Assert.Equal(System.DBNull.Value, dal.GetMailTemplate1(0).Tables[0].Rows[0]["CategoryName"]);
            dal.GetMailTemplate1(12);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("select TemplateID,TemplateName from MailTemplate", requests[1].Text);
            // The term goes in as a parameter and is wrapped in wildcards in SQL, matching either
            // the name or the content.
            Assert.Contains("where TemplateName like '%' + @TemplateNameContent + '%' or TemplateContent like '%' + @TemplateNameContent + '%'", requests[2].Text);
            Assert.Equal("退", requests[2]["@TemplateNameContent"]);
            Assert.DoesNotContain("where", requests[3].Text);
            // A non-zero category adds a parameterised filter on a.CategoryID.
            Assert.EndsWith("where a.CategoryID=@CategoryID", requests[4].Text);
            Assert.Equal(12, requests[4]["@CategoryID"]);
        }
    }
}
