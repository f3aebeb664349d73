/*
 * Checks that ExpressAccount.Insert sends exactly one request, the ProcExpressAccountInsert
 * procedure, with the account fields as its five parameters in declared order.
 */
using System.Linq;
using Selnotec.ERP.DAL.Finance;
using Selnotec.ERP.Model.Financy;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Finance
{
    public class ExpressAccountTests : StandInTest
    {
        public ExpressAccountTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void InsertSendsTheAccountEntry()
        {
            Server.Procedure("ProcExpressAccountInsert", "@ExpressCompanyID int, @FormCode bigint, @SumMoney decimal(18,2), @Oper nvarchar(50), @Remark nvarchar(500)", call => Answer.Affected(1));

            new ExpressAccount().Insert(new ExpressAccountInfo { ExpressCompanyID = 5, FormCode = 2012345L, SumMoney = 12.5m, Oper = "E01", Remark = null });

            Request request = Assert.Single(Server.Requests);
            Assert.Equal("ProcExpressAccountInsert", request.Text);
            // A null Remark reaches the server as DBNull.Value, so the procedure receives SQL NULL
            // for the missing remark.
            Assert.Equal(new object[] { 5, 2012345L, 12.5m, "E01", System.DBNull.Value }, request.Parameters.Select(p => p.Value));
        }
    }
}
