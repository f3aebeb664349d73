/*
 * Clears, inserts and lists the materials of one product code prefix through ProductMaterial,
 * checking the values sent and how the listed rows map back.
 */
using System.Linq;
using Selnotec.ERP.DAL.Product;
using Selnotec.ERP.Model.Product;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class ProductMaterialTests : StandInTest
    {
        public ProductMaterialTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheMaterialsOfAProductAreClearedAddedAndListed()
        {
            // The delete reports two rows, but the test does not read that count.
            Server.Query("delete from ProductMaterial where ProductCodePrefix=@ProductCodePrefix", call => Answer.Affected(2));
            Server.Query("INSERT INTO ProductMaterial(ProductCodePrefix,MaterialCode,Amount,Scale)", call => Answer.Affected(1));
            // The listing joins the material, product and SKU tables, and one row comes back.
            Server.Query("from ProductMaterial m,Product p,Clothes c", call => Answer.Rows(Data.Table("MaterialCode,ProductName,Amount,Scale", Data.Row("90000011", "纽扣", 6, 0.5m))));

            ProductMaterial material = new ProductMaterial();
            material.Clear("100");
            material.Insert(new ProductMaterialInfo { ProductCodePrefix = "100", MaterialCode = "90000011", Amount = 6, Scale = 0.5m });
            var list = material.ListByProduct("100");

            ProductMaterialInfo info = Assert.Single(list);
            // The listed row has no prefix column, so ProductCodePrefix comes from the argument.
            // Amount stays an int and Scale a decimal.
            Assert.Equal(new object[] { "100", "90000011", 6, 0.5m }, new object[] { info.ProductCodePrefix, info.MaterialCode, info.Amount, info.Scale });
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("100", requests[0]["@ProductCodePrefix"]);
            // The insert sends all four fields in column order.
            Assert.Equal(new object[] { "100", "90000011", 6, 0.5m }, requests[1].Parameters.Select(p => p.Value));
            Assert.Equal("100", requests[2]["@ProductCodePrefix"]);
        }
    }
}
