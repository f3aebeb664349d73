/*
 * Runs OrderRedeployDAL's three parameterless redeploy procedures and GetRedeployCode, which
 * returns the single RedeployCodeList value of a statement bounded by a begin time and an end
 * time. AuotoRedeploy returns the @Result bit output.
 */
using System;
using System.Linq;
using Selnotec.ERP.DAL.Logistics;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Logistics
{
    public class OrderRedeployDALTests : StandInTest
    {
        public OrderRedeployDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheRedeployJobsRunAndTheCodesOfARangeComeBackAsOneList()
        {
            Server.Procedure("ProcRedeployAutoToDifferentHouse", "@Result bit output", call => new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcDifferenceRedeployAutoConvertStaus", "", call => Answer.Affected(2));
            Server.Procedure("ProcRedeployCancelForOrder", "", call => Answer.Affected(1));
            // The statement's ISNULL turns a null @RedeployCode into an empty string; here the
            // server answers A1,B2 directly.
            Server.Query("SELECT ISNULL(@RedeployCode,'') as RedeployCodeList", call => Data.One("RedeployCodeList", "A1,B2"));

            OrderRedeployDAL dal = new OrderRedeployDAL();
            bool redeployed = dal.AuotoRedeploy();
            dal.RedeployComplete();
            dal.RedeployCancelForOrder();
            string codes = dal.GetRedeployCode("2026-12-01", "2026-12-02");

            Request[] requests = Server.Requests.ToArray();
            Assert.True(redeployed);
            Assert.Equal("A1,B2", codes);
            Assert.Equal(new[] { "ProcRedeployAutoToDifferentHouse", "ProcDifferenceRedeployAutoConvertStaus", "ProcRedeployCancelForOrder" }, requests.Take(3).Select(r => r.Text));
            // The bounds are sent as the strings given, with no conversion to DateTime.
            Assert.Equal(new object[] { "2026-12-01", "2026-12-02" }, new[] { requests[3]["@BeginTime"], requests[3]["@EndTime"] });
        }
    }
}
