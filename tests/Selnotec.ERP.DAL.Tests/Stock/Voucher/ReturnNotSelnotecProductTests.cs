/*
 * These tests drive ReturnNotSelnotecProduct, which records returned foreign products with plain
 * SQL. Rows are added and soft-deleted (status=-1) inside a unit of work, then read back by
 * returns code or by form code. The checks cover which values are written into the SQL and which
 * are bound, how a missing returns code changes the insert, and that each delete reports whether
 * any row changed.
 */
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class ReturnNotSelnotecProductTests : StandInTest
    {
        public ReturnNotSelnotecProductTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void ForeignProductsAreAddedListedAndSoftDeleted()
        {
            Server.Query("select code,description from NotSelnotecProductCode", c => Answer.Rows(Data.Table("code,description", Data.Row("X1", "外品"))));
            // Every insert answers one affected row.
            Server.Query("insert into ReturnNotSelnotecProduct(", c => Answer.Affected(1));
            Server.Query("where rnvp.ReturnsCode=@ReturnsCode and rnvp.status=1", c => Answer.Rows(Data.Table("autoId,ProductCode,Description,ProductName,amount", Data.Row(5L, "X1", "外品", "杯子", 2))));
            Server.Query("where (rnvp.OrderCode=", c => Answer.Rows(Data.Table("autoId,amount", Data.Row(6L, 1))));
            // Soft deletes affect 2 rows, except the one aimed at AutoId=7, which affects 0. The
            // delete methods return true for 2 and false for 0.
            Server.Query("update ReturnNotSelnotecProduct set status=-1", c => Answer.Affected(c.Text.Contains("AutoId=7") ? 0 : 2));

            var products = new ReturnNotSelnotecProduct();
            Assert.Equal("外品", products.GetProductCodes().Rows[0]["description"]);
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                // With a returns code, the insert includes the ReturnsCode column.
                Assert.True(products.AddProducts("TH1", 3001, 1, "X1", "杯子", 2, "oper", "SL1", "SZ"));
                // A null returns code drops that column, and a null accept code is sent as "".
                Assert.True(products.AddProducts(null, 3002, 0, "X2", "盘子", 1, "oper", null, "SZ"));
                Assert.True(products.DelByReturnAndProduct("TH1", "X1"));
                Assert.True(products.DelByFormCodeAndProduct(3001, "X1"));
                Assert.False(products.DelById(7));
                uow.Complete();
            }
            // These reads run after the unit has completed.
            Assert.Equal(2, products.GetProductsByReturnsId("TH1").Rows[0]["amount"]);
            Assert.Equal(6L, products.GetProductsByFormCode(3001).Rows[0]["autoId"]);

            // The indexes follow call order: 0 codes, 1 and 2 inserts, 3 to 5 deletes, 6 by
            // returns code, 7 by form code.
            Request[] r = Server.Requests.ToArray();
            // The order code and quantity are written in as numbers and the return type as a
            // quoted string. @Oper serves both CreateBy and UpdateBy, so only six values are
            // bound.
            Assert.Contains("ReturnNotSelnotecProduct(ReturnsCode,OrderCode,ReturnType,Status,ProductCode,ProductName,Qty,CreateBy,UpdateBy,acceptCode,houseCode) values(@ReturnsCode,3001,'1',1,@ProductCode,@ProductName,2,@Oper,@Oper,@AcceptCode,@HouseCode)", r[1].Text);
            Assert.Equal(new object[] { "TH1", "X1", "杯子", "oper", "SL1", "SZ" }, r[1].Parameters.Select(p => p.Value));
            Assert.Contains("ReturnNotSelnotecProduct(OrderCode,ReturnType,Status,ProductCode,ProductName,Qty,CreateBy,UpdateBy,acceptCode,houseCode) values(3002,'0',1,", r[2].Text);
            Assert.Equal("", r[2]["@AcceptCode"]);
            Assert.Equal("TH1", r[6]["@ReturnsCode"]);
            // The form code matches either the numeric OrderCode or the acceptCode text.
            Assert.Contains("(rnvp.OrderCode=3001 or rnvp.acceptCode='3001' )", r[7].Text);
            Assert.Equal(new object[] { "TH1", "X1" }, r[3].Parameters.Select(p => p.Value));
            Assert.Contains("where OrderCode=3001 and status=1 and productCode=@ProductCode", r[4].Text);
            Assert.EndsWith("where AutoId=7", r[5].Text);
            // The five writes made inside the unit all end committed.
            Assert.All(r.Skip(1).Take(5), x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }
    }
}
