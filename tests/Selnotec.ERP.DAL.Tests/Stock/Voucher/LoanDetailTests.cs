/*
 * Checks LoanDetail's lend-out and return inserts, the delete of a lent line and the listing, with
 * one request per call in call order.
 */
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class LoanDetailTests : StandInTest
    {
        private const string Line = "@FormCode varchar(20), @ProductCode varchar(20), @ProductName nvarchar(100), @Unit nvarchar(10), @Amount int, @Broken int, @Size nvarchar(20), @Remark nvarchar(200), @Price decimal(18,2)";

        public LoanDetailTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void LinesGoOutComeInAreDeletedAndListed()
        {
            // The out insert has three outputs. @Result becomes the return value (-1 here), and
            // the other two come back through the out parameters as 1 and 0.
            Server.Procedure("ProcLoanDetailInsertOut", Line + ", @Result int output, @CurForOrder int output, @CurBroken int output", c => new Answer { Outputs = { ["@Result"] = -1, ["@CurForOrder"] = 1, ["@CurBroken"] = 0 } });
            Server.Procedure("ProcLoanDetailInsertIn", Line, c => Answer.Affected(1));
            Server.Procedure("ProcLoanDetailDeleteOut", "@FormCode varchar(20), @ProductCode varchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcLoanDetailSelectByFormCode", "@FormCode varchar(20)", c => Answer.Rows(Data.Table("ProductCode,ForOrder", Data.Row("P1", 4))));

            var detail = new LoanDetail();
            Assert.Equal(-1, detail.AddOut("JC1", "P1", "衬衫", "件", 2, 0, "L", "借出", 20m, out int curForOrder, out int curBroken));
            Assert.Equal(new[] { 1, 0 }, new[] { curForOrder, curBroken });
            detail.AddIn("JC1", "P1", "衬衫", "件", 1, 1, "L", "归还", 20m);
            detail.DelOutDetail("JC1", "P1");
            Assert.Equal(4, detail.ListByFormCode("JC1").Tables[0].Rows[0]["ForOrder"]);

            Request[] r = Server.Requests.ToArray();
            // Take(9) leaves out the three outputs that follow the nine inputs.
            Assert.Equal(new object[] { "JC1", "P1", "衬衫", "件", 2, 0, "L", "借出", 20m }, r[0].Parameters.Take(9).Select(p => p.Value));
            // The return insert declares no outputs, so these nine values are its whole parameter
            // list, in argument order.
            Assert.Equal(new object[] { "JC1", "P1", "衬衫", "件", 1, 1, "L", "归还", 20m }, r[1].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "JC1", "P1" }, r[2].Parameters.Select(p => p.Value));
            Assert.Equal("JC1", r[3]["@FormCode"]);
        }
    }
}
