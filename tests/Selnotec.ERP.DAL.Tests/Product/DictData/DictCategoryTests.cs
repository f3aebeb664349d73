/*
 * Runs DictCategory through add, edit, view, both listings and delete against declared stored
 * procedures, then checks the recorded requests by position.
 */
using System.Linq;
using Selnotec.ERP.DAL.Product.DictData;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product.DictData
{
    public class DictCategoryTests : StandInTest
    {
        public DictCategoryTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ACategoryIsAddedEditedListedAndDeleted()
        {
            // Add reports success only through the @Added output bit, which is answered true here.
            Server.Procedure("ProcDictCategoryInsert", "@CategoryCode char(1), @RootCode char(1), @CategoryName nvarchar(50), @Added bit output", call => new Answer { Outputs = { ["@Added"] = true } });
            Server.Procedure("ProcDictCategoryUpdate", "@CategoryCode char(1), @RootCode char(1), @CategoryName nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcDictCategorySelectAll", "", call => Answer.Rows(Data.Table("CategoryCode", Data.Row("1"), Data.Row("2"))));
            Server.Procedure("ProcDictCategorySelectByRootCode", "@RootCode char(1)", call => Data.One("CategoryName", "衬衫"));
            // The @Deleted output is answered false, so Delete must return false.
            Server.Procedure("ProcDictCategoryDelete", "@CategoryCode char(1), @RootCode char(1), @Deleted bit output", call => new Answer { Outputs = { ["@Deleted"] = false } });

            DictCategory category = new DictCategory();
            Assert.True(category.Add("1", "A", "衬衫"));
            category.Edit("1", "A", "长袖衬衫");
            // View is only exercised, and nothing about its result is asserted.
            category.View();
            Assert.Equal(2, category.ListAll().Tables[0].Rows.Count);
            Assert.Equal("衬衫", category.ListByProductCode("A").Tables[0].Rows[0][0]);
            Assert.False(category.Delete("1", "A"));

            var requests = Server.Requests.ToArray();
            // Take(3) skips the trailing @Added output parameter.
            Assert.Equal(new object[] { "1", "A", "衬衫" }, requests[0].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal("长袖衬衫", requests[1]["@CategoryName"]);
            // Request 3 is the ListByProductCode call, which sends its argument as @RootCode.
            Assert.Equal("A", requests[3]["@RootCode"]);
            // The delete command text ends with the procedure name in brackets.
            Assert.EndsWith("ProcDictCategoryDelete]", requests[4].Text);
            // The code and the root are sent before the @Deleted output.
            Assert.Equal(new object[] { "1", "A" }, requests[4].Parameters.Take(2).Select(p => p.Value));
        }
    }
}
