/*
 * These tests check that RedeployPlan lists only unflagged plans and turns a source and target
 * house into a new redeploy voucher, whose code it returns from the procedure's output.
 */
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class RedeployPlanTests : StandInTest
    {
        public RedeployPlanTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void ListsOpenPlansAndTurnsThemIntoAVoucher()
        {
            Server.Query("from RedeployPlan r,Product p,Clothes c", c => Answer.Rows(Data.Table("PlanID,SourceHouse,TargetHouse,ProductCode,Amount", Data.Row(1, "SZ", "BJ", "P1", 5))));
            Server.Procedure("ProcRedeployInsertByPlanSub", "@SourceHouse varchar(20), @TargetHouse varchar(20), @RedeployCode varchar(20) output", c => new Answer { Outputs = { ["@RedeployCode"] = "DB7" } });

            var plan = new RedeployPlan();
            Assert.Equal("BJ", plan.GetPlans().Tables[0].Rows[0]["TargetHouse"]);
            // InsertRedeploy returns the @RedeployCode output as its result.
            Assert.Equal("DB7", plan.InsertRedeploy("SZ", "BJ"));

            Assert.Contains("and r.Flag=0", Server.Requests[0].Text);
            // The source and target houses are sent in that order, ahead of the output.
            Assert.Equal(new object[] { "SZ", "BJ" }, Server.Requests[1].Parameters.Take(2).Select(p => p.Value));
        }
    }
}
