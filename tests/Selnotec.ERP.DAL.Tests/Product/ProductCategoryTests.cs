/*
 * Maps the two result sets of the category property procedure into property DTOs, each holding the
 * option rows that carry its PropertyID.
 */
using System.Linq;
using Selnotec.ERP.DAL.Product;
using Selnotec.Services.Products.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class ProductCategoryTests : StandInTest
    {
        public ProductCategoryTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ThePropertiesOfACategoryComeWithTheirOwnOptions()
        {
            // The first table holds the properties. Both options in the second table belong to
            // PropertyID 3, so property 4 gets none.
            Server.Procedure("ProcNewPropertySelectByCategory", "@CategoryCode int", call => Answer.Rows(
                Data.Table("PropertyID,PropertyName,ChoiceMothod,IsSelected,PropertyType,Comment",
                    Data.Row(3, "颜色", 1, true, (short)2, "必选"), Data.Row(4, "面料", 0, false, (short)10, null)),
                Data.Table("PropertyValueID,PropertyID,PropertyValue", Data.Row(31, 3, "红"), Data.Row(32, 3, "蓝"))));

            var properties = new ProductCategory().GetProperties("12");

            ProductPropertyDTO color = properties[0], fabric = properties[1];
            // ChoiceMothod 1 maps to Single, the short PropertyType 2 maps to the int 2, and the
            // category argument is copied into CategoryId.
            Assert.Equal(new object[] { "3", "颜色", "Single", true, 2, "必选", "12" }, new object[] { color.Id, color.Name, color.InputMode, color.Required, color.PropertyType, color.Comment, color.CategoryId });
            Assert.Equal(new[] { "31:3:红", "32:3:蓝" }, color.Options.Select(o => o.Id + ":" + o.PropertyId + ":" + o.Value));
            // ChoiceMothod 0 maps to Input, and a null Comment becomes empty.
            Assert.Equal(new object[] { "Input", false, 10, "" }, new object[] { fabric.InputMode, fabric.Required, fabric.PropertyType, fabric.Comment });
            Assert.Empty(fabric.Options);
            // The id string 12 is sent as the int 12.
            Assert.Equal(12, Server.Requests.Single()["@CategoryCode"]);
        }
    }
}
