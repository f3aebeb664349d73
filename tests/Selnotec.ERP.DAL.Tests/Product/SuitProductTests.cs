/*
 * Checks that SuitProduct sends each product change of a suit as the matching stored-procedure
 * call, with the expected parameters and in call order. Products are added, listed, changed and
 * removed against stubbed procedures, and then the recorded requests are read back.
 */
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Product;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class SuitProductTests : StandInTest
    {
        public SuitProductTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ProductsOfASuitAreAddedWithTheNewPriceRoundedListedChangedAndRemoved()
        {
            // Both price parameters are declared as decimal(18,3). The assertions below show that
            // only NewPrice is rounded to two places, with halves going away from zero: 12.345
            // becomes 12.35 and -12.345 becomes -12.35. OrgPrice 12.345 is sent unchanged.
            Server.Procedure("ProcSuitProductInsert", "@SuitCode varchar(20), @ProductCode varchar(20), @ProductName nvarchar(50), @Unit nvarchar(10), @Amount int, @OrgPrice decimal(18,3), @NewPrice decimal(18,3)", call => Answer.Affected(1));
            Server.Procedure("ProcSuitProductDelete", "@SuitCode varchar(20), @ProductCode varchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcSuitProductClear", "@SuitCode varchar(20)", call => Answer.Affected(2));
            // The listing returns this fixed row whatever was added. The Amount of 2 checked later
            // therefore comes from the stub, not from the earlier Add calls.
            Server.Procedure("ProcSuitProductSelectItems", "@SuitCode varchar(20)", call => Answer.Rows(Data.Table("ProductCode,Amount", Data.Row("1000001", 2))));
            Server.Procedure("ProcSuitProductUpdateAmount", "@SuitCode varchar(20), @ProductCode varchar(20), @Amount int", call => Answer.Affected(1));

            SuitProduct suitProduct = new SuitProduct();
            suitProduct.Add("T01", "1000001", "衬衫", "件", 2, 12.345m, 12.345m);
            suitProduct.Add("T01", "1000002", "长裤", "条", 1, 20m, -12.345m);
            DataSet items = suitProduct.ListBySuitCode("T01");
            suitProduct.EditAmount("T01", "1000001", 3);
            suitProduct.Delete("T01", "1000002");
            // Delete with only a suit code goes to ProcSuitProductClear, not
            // ProcSuitProductDelete. This is why the last expected request is the clear procedure.
            suitProduct.Delete("T01");

            Assert.Equal(2, items.Tables[0].Rows[0]["Amount"]);
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new[] { "ProcSuitProductInsert", "ProcSuitProductInsert", "ProcSuitProductSelectItems", "ProcSuitProductUpdateAmount", "ProcSuitProductDelete", "ProcSuitProductClear" }, requests.Select(r => r.Text));
            // Parameter values are compared in declaration order, which also pins the order in
            // which the DAL binds them.
            Assert.Equal(new object[] { "T01", "1000001", "衬衫", "件", 2, 12.345m, 12.35m }, requests[0].Parameters.Select(p => p.Value));
            Assert.Equal(-12.35m, requests[1]["@NewPrice"]);
            Assert.Equal(3, requests[3]["@Amount"]);
            Assert.Equal("1000002", requests[4]["@ProductCode"]);
            Assert.Equal("T01", requests[5]["@SuitCode"]);
        }
    }
}
