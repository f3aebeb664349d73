/*
 * Checks that CampaignRole reads only enabled rules, by campaign ID or through an order's
 * OrderCampaign link. Each key is passed as a string parameter.
 */
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Marketing;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Marketing
{
    public class CampaignRoleTests : StandInTest
    {
        public CampaignRoleTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void FindsTheEnabledRulesOfACampaignAndOfAnOrdersCampaign()
        {
            // One rules table answers both queries, with a decimal PointProportion and a boolean
            // CanReject.
            DataTable rules = Data.Table("CampaignRoleId,CampaignId,CanReject,PointProportion", Data.Row(3, 7, true, 1.5m));
            Server.Query("FROM CampaignRole cr WHERE cr.Enable=1 AND cr.CampaignId=@CampaignId", call => Answer.Rows(rules));
            Server.Query("JOIN OrderCampaign oc ON cr.CampaignId=oc.CampaignId WHERE cr.Enable=1 AND oc.FormCode=@FormCode", call => Answer.Rows(rules));

            CampaignRole dal = new CampaignRole();
            Assert.Equal(1.5m, dal.GetByCampaignId("7").Tables[0].Rows[0]["PointProportion"]);
            Assert.Equal(true, dal.GetByOrderId("2012345678").Tables[0].Rows[0]["CanReject"]);

            // Both keys reach the database as the strings given, not converted to numbers.
            Assert.Equal("7", Server.Requests[0]["@CampaignId"]);
            Assert.Equal("2012345678", Server.Requests[1]["@FormCode"]);
        }
    }
}
