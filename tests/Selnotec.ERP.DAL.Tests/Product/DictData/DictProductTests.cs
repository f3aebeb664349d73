/*
 * Exercises DictProduct as it adds and renames a root code and runs its three listings, then
 * checks the values and command text sent.
 */
using System.Linq;
using Selnotec.ERP.DAL.Product.DictData;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product.DictData
{
    public class DictProductTests : StandInTest
    {
        public DictProductTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AProductKindIsAddedEditedAndListedWithMajorsAndPurchaseTypes()
        {
            Server.Procedure("ProcDictProductInsert", "@RootCode char(1), @RootName nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcDictProductUpdate", "@RootCode char(1), @RootName nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcDictProductSelectAll", "", call => Answer.Rows(Data.Table("RootCode", Data.Row("0"), Data.Row("A"))));
            Server.Query("SELECT RootCode,RootName FROM DictProduct where RootCode<>'0'", call => Answer.Rows(Data.Table("RootCode,RootName", Data.Row("A", "上衣"))));
            Server.Query("Select PurchaseProductTypeCode, PurchaseProductTypeName FROM PurchaseProductType", call => Data.One("PurchaseProductTypeCode", 1));

            DictProduct product = new DictProduct();
            product.Add("A", "上衣");
            product.Edit("A", "上装");
            // ListAll returns the select-all procedure's rows as they come, 0 included.
            Assert.Equal(2, product.ListAll().Tables[0].Rows.Count);
            Assert.Equal("上衣", product.ListMajor().Tables[0].Rows[0]["RootName"]);
            // The purchase type code arrives as an int.
            Assert.Equal(1, product.ListProductType().Tables[0].Rows[0][0]);

            var requests = Server.Requests.ToArray();
            // Insert and update each send just the code and the name, in that order.
            Assert.Equal(new object[] { "A", "上衣" }, requests[0].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "A", "上装" }, requests[1].Parameters.Select(p => p.Value));
            // The select-all request text is the bare procedure name.
            Assert.Equal("ProcDictProductSelectAll", requests[2].Text);
        }
    }
}
