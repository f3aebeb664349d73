/*
 * Checks MailTemplateTypeDAL's category tree operations. These are adding under a parent, deleting
 * through a procedure that reports a result code, listing and searching categories not marked
 * deleted, renaming and re-parenting. Each operation makes a single request.
 */
using System.Linq;
using Selnotec.ERP.DAL.Mail;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Mail
{
    public class MailTemplateTypeDALTests : StandInTest
    {
        public MailTemplateTypeDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ManagesTheCategoryTreeAndSearchesOnlyCategoriesNotDeleted()
        {
            Server.Procedure("ProcMailTemplateTypeInsert", "@CategoryName nvarchar(50), @Desp nvarchar(200), @ParentID int, @CategoryID int output", call => new Answer { Outputs = { ["@CategoryID"] = 12 } });
            Server.Procedure("ProcMailTemplateDel", "@CategoryID int, @Result int output", call => new Answer { Outputs = { ["@Result"] = -1 } });
            Server.Query("SELECT CategoryID,CategoryName,ParentID,Desp FROM MailTemplateType where IsDelete=0", call => Answer.Rows(Data.Table("CategoryID,CategoryName,ParentID,Desp", Data.Row(12, "售后", 0, ""))));
            Server.Query("update MailTemplateType set CategoryName=@CategoryName where CategoryID=12", call => Answer.Affected(1));
            Server.Query("FROM MailTemplateType WHERE IsDelete=0 AND CategoryName like '%' + @Keyword + '%'", call => Answer.Rows(Data.Table("CategoryID,CategoryName,Desp", Data.Row(12, "售后服务", ""))));
            Server.Query("update MailTemplateType set ParentID=3 where CategoryID=12", call => Answer.Affected(1));

            MailTemplateTypeDAL dal = new MailTemplateTypeDAL();
            // Add returns the @CategoryID output, and Delete returns the @Result output as given,
            // here -1.
            Assert.Equal(12, dal.Add("售后", "", 0));
            Assert.Equal(-1, dal.Delete(12));
            Assert.Equal("售后", dal.ListAll().Rows[0]["CategoryName"]);
            // Rename writes the category ID into the SQL text and sends the name as a parameter
            // with its single quote removed.
            dal.Rename(12, "售后'服务");
            // The search keyword also has its quote removed before it is sent as @Keyword.
            Assert.Equal(12, dal.Search("售'后").Rows[0]["CategoryID"]);
            // UpdateParentID writes both IDs into the update text, as the stubbed query shows.
            dal.UpdateParentID(12, 3);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "售后", "", 0 }, new[] { "@CategoryName", "@Desp", "@ParentID" }.Select(n => requests[0][n]));
            Assert.Equal(12, requests[1]["@CategoryID"]);
            Assert.Equal("售后服务", requests[3]["@CategoryName"]);
            Assert.Equal("售后", requests[4]["@Keyword"]);
            // Six requests for six calls shows that no method makes a second round trip.
            Assert.Equal(6, requests.Length);
        }
    }
}
