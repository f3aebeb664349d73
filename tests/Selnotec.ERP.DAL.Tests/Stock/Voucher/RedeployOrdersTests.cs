/*
 * These tests check that RedeployOrders sums the open requirements (flag=0) with a query, and that
 * UpdateFlag then calls a procedure that takes no parameters.
 */
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class RedeployOrdersTests : StandInTest
    {
        public RedeployOrdersTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void SumsOpenRequirementsAndFlagsThem()
        {
            Server.Query("from RedeployOrders where flag=0", c => Answer.Rows(Data.Table("HouseCode,ProductCode,amount", Data.Row("SZ", "P1", 4))));
            // The empty declaration means the flag procedure is called without arguments.
            Server.Procedure("ProcRedeployOrderFlag", "", c => Answer.Affected(3));

            var orders = new RedeployOrders();
            Assert.Equal(4, orders.GetRequirementSum().Tables[0].Rows[0]["amount"]);
            orders.UpdateFlag();

            // Requests[1] is the flag call, sent after the sum query at index 0.
            Assert.Equal("ProcRedeployOrderFlag", Server.Requests[1].Text);
            Assert.Empty(Server.Requests[1].Parameters);
        }
    }
}
