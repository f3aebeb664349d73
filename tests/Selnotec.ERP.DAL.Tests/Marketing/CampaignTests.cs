/*
 * Checks that Campaign reads campaigns, returns a campaign's amount and balance through the output
 * parameters of ProcCampaignBalanceGet, and links an order to a campaign. Answers are registered
 * on the server first, and the calls then run in a fixed order. That order makes requests[2] the
 * GetByOrderId call, requests[3] the GetById overload with out values, and requests[4]
 * CreateOrderCampaign.
 */
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Marketing;
using Selnotec.Services.Marketing.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Marketing
{
    public class CampaignTests : StandInTest
    {
        public CampaignTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ReadsCampaignsWithTheirBalancesAndLinksAnOrderToOne()
        {
            DataTable campaign = Data.Table("CampaignId,Name,DeptNo,DeptName", Data.Row(7, "双十一", "D01", "市场部"));
            // Both fragments answer with the same row, so campaign 7 comes back whichever fragment
            // the GetById text matches.
            Server.Query("WHERE c.Enable = 1", call => Answer.Rows(campaign));
            Server.Query("WHERE c.Enable = 1 AND c.CampaignId=7", call => Answer.Rows(campaign));
            // The two output values are what the out parameters of GetByOrderId and the
            // three-argument GetById read back.
            Server.Procedure("ProcCampaignBalanceGet", "@Index int, @CampaignId int, @OrderId bigint, @CampaignAmount decimal(18,2) output, @CampaignBalance decimal(18,2) output",
                call => new Answer { Tables = { campaign }, Outputs = { ["@CampaignAmount"] = 5000.50m, ["@CampaignBalance"] = 1200.25m } });
            Server.Query("INSERT INTO OrderCampaign(FormCode,CampaignId,CreateBy)", call => Answer.Affected(1));

            Campaign dal = new Campaign();
            Assert.Equal("双十一", dal.GetById(7).Tables[0].Rows[0]["Name"]);
            Assert.Equal("市场部", dal.GetAll().Tables[0].Rows[0]["DeptName"]);
            DataSet byOrder = dal.GetByOrderId(2012345678L, out decimal amount, out decimal balance);
            Assert.Equal(new[] { 5000.50m, 1200.25m }, new[] { amount, balance });
            Assert.Equal(7, byOrder.Tables[0].Rows[0]["CampaignId"]);
            dal.GetById(7, out amount, out balance);
            Assert.Equal(1200.25m, balance);
            dal.CreateOrderCampaign(new OrderCampaignDTO { OrderId = 2012345678L, CampaignId = 7, CreateBy = null });

            Request[] requests = Server.Requests.ToArray();
            // GetByOrderId sends @Index 1 with @CampaignId 0 and the order id, while GetById sends
            // @Index 0, the campaign id and order 0. @Index therefore picks which key the
            // procedure uses.
            Assert.Equal(new object[] { 1, 0, 2012345678L }, new[] { "@Index", "@CampaignId", "@OrderId" }.Select(n => requests[2][n]));
            Assert.Equal(new object[] { 0, 7, 0L }, new[] { "@Index", "@CampaignId", "@OrderId" }.Select(n => requests[3][n]));
            // OrderId goes out as @FormCode, and a null CreateBy reaches the server as an empty
            // string.
            Assert.Equal(new object[] { 2012345678L, 7, "" }, new[] { "@FormCode", "@CampaignId", "@CreateBy" }.Select(n => requests[4][n]));
        }
    }
}
