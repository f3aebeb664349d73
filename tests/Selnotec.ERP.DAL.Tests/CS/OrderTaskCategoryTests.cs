using System;
using System.Linq;
using Selnotec.ERP.DAL.CS;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.CS
{
    public class OrderTaskCategoryTests : StandInTest
    {
        public OrderTaskCategoryTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void CategoriesAreAddedEditedReadAndDeleted()
        {
            Server.Procedure("ProcOrderTaskCateInsert", "@CategoryName nvarchar(50), @Desp nvarchar(200), @ParentID int, @CategoryID int output", call => new Answer { Outputs = { ["@CategoryID"] = 31 } });
            Server.Procedure("ProcOrderTaskCateDel", "@CategoryID int, @Result int output", call => new Answer { Outputs = { ["@Result"] = 1 } });
            // This one registration answers all four update calls, from Rename through
            // UpdateParentID.
            Server.Query("update OrderTaskCate set", call => Answer.Affected(1));
            Server.Query("select template from ordertaskcate(nolock) where categoryid=31", call => Answer.Scalar("模板"));
            // Category 32 has a DBNull template, which GetTemplate is expected to turn into an
            // empty string.
            Server.Query("select template from ordertaskcate(nolock) where categoryid=32", call => Answer.Scalar(DBNull.Value));
            Server.Query("select Desp from OrderTaskCate where CategoryID=31", call => Answer.Scalar("说明"));
            Server.Query("FROM OrderTaskCate where IsDelete=0", call => Answer.Rows(Data.Table("CategoryID,CategoryName,ParentID,Desp", Data.Row(31, "物流", 0, "说明"))));
            Server.Query("WHERE CategoryName like '%' + @Keyword + '%'", call => Answer.Rows(Data.Table("CategoryID,CategoryName,Desp", Data.Row(31, "物流", "说明"))));
            Server.Query("SELECT * FROM OrderTaskCate ORDER BY ParentID", call => Answer.Rows(Data.Table("CategoryID,IsDelete", Data.Row(31, true))));
            var dal = new OrderTaskCategory();

            Assert.Equal(31, dal.Add("物流", "说明", 0));
            // Names, descriptions, templates and search keywords that contain an apostrophe reach
            // the database with it removed, as the asserts on r[1] to r[3] and r[10] show.
            dal.Rename(31, "O'Neil的");
            dal.UpdateDescription(31, "新'说明");
            dal.UpdateTemplate(31, "模'板");
            dal.UpdateParentID(31, 2);
            Assert.Equal(new[] { "模板", "", "说明", "说明" }, new[] { dal.GetTemplate(31), dal.GetTemplate(32), dal.GetDequeryText(31), dal.GetDesp(31) });
            Assert.Equal("物流", dal.ListAll().Rows[0]["CategoryName"]);
            Assert.Equal(31, dal.Search("物'流").Rows[0]["CategoryID"]);
            Assert.Equal(true, dal.SearchTree().Rows[0]["IsDelete"]);
            Assert.Equal(1, dal.Delete(31));

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "物流", "说明", 0 }, r[0].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(new object[] { "ONeil的", 31, "新说明", "模板" }, new[] { r[1]["@Name"], r[1]["@CategoryID"], r[2]["@Desp"], r[3]["@Template"] });
            // The parent change is sent with its values written into the statement text rather
            // than as parameters.
            Assert.Equal("update OrderTaskCate set ParentID=2 where CategoryID=31", r[4].Text);
            Assert.Equal("物流", r[10]["@Keyword"]);
            Assert.Equal(31, r[12]["@CategoryID"]);
        }
    }
}
