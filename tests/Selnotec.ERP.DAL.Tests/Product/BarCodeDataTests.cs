/*
 * Checks GetBarcode against a query answered by the @ClothesCode it binds. A known SKU gives one
 * row whose fourth column, Column1, becomes Barcode. An unknown SKU gives an empty table and still
 * yields a BarcodeInfo, with a null ClothesCode.
 */
using Selnotec.ERP.DAL.Product;
using Selnotec.ERP.Model.Product;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class BarCodeDataTests : StandInTest
    {
        public BarCodeDataTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheBarcodeOfAnSkuIsReadByPositionAndAMissingSkuGivesAnEmptyInfo()
        {
            Server.Query("where T1.ClothesCode=@ClothesCode", call => "10000011".Equals(call["@ClothesCode"])
                ? Answer.Rows(Data.Table("ClothesCode,ProductName,Size,Column1", Data.Row("10000011", "衬衫", "M", "6901234567890")))
                : Answer.Rows(Data.Table("ClothesCode,ProductName,Size,Column1")));

            BarcodeInfo found = new BarCodeData().GetBarcode("10000011");
            BarcodeInfo missing = new BarCodeData().GetBarcode("99999999");

            Assert.Equal(new[] { "10000011", "衬衫", "M", "6901234567890" }, new[] { found.ClothesCode, found.ProductName, found.Size, found.Barcode });
            Assert.Null(missing.ClothesCode);
            // Request 1 is the second lookup, showing the missing code was still sent.
            Assert.Equal("99999999", Server.Requests[1]["@ClothesCode"]);
        }
    }
}
