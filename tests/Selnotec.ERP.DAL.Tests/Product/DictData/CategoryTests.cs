using System.Linq;
using Selnotec.ERP.DAL.Product.DictData;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product.DictData
{
    public class CategoryTests : StandInTest
    {
        public CategoryTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void LinesAreListedAndTheCategoriesOfALineAreFilteredByItsId()
        {
            Server.Query("select LineID ,LineName from ProductLine", call => Answer.Rows(Data.Table("LineID,LineName", Data.Row("1", "女装"))));
            // Matched by the join and the LineID filter, so each category call gets this one row.
            Server.Query("left join DictProduct T4 on T3.RootCode=T4.RootCode where T1.LineID=@LineID",
                call => Answer.Rows(Data.Table("CategoryCode,CategoryName", Data.Row("A,1", "上衣-衬衫"))));

            Category category = new Category();
            var lines = category.GetCategories();
            var categories = category.GetCategory("1");
            // A null line id is also sent, and the last assertion expects it to arrive as an empty
            // string.
            category.GetCategory(null);

            Assert.Equal("女装", lines.Tables[0].Rows[0]["LineName"]);
            Assert.Equal("A,1", categories.Tables[0].Rows[0]["CategoryCode"]);
            // Skip(1) drops the line listing, which leaves the two category calls in call order.
            Assert.Equal(new object[] { "1", "" }, Server.Requests.Skip(1).Select(r => r["@LineID"]));
        }
    }
}
