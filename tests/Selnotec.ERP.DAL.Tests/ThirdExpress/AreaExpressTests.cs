/*
 * Checks that AreaExpress stores a delivery limit time for an area and an express company through
 * a procedure. It then reads the value back through a query that returns an open reader.
 */
using System.Data.SqlClient;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.ThirdExpress
{
    public class AreaExpressTests : StandInTest
    {
        public AreaExpressTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ALimitTimeIsAddedAndReadBackForAnAreaAndCompany()
        {
            Server.Procedure("ProcAreaExpressInsert", "@AreaID nvarchar(50), @ExpressCompanyID int, @LimitTime int", call => Answer.Affected(1));
            Server.Query("Select LimitTime From AreaExpress where areaid=@AreaID and ExpressCompanyID=3", call => Answer.Scalar(48));

            ERP.DAL.ThirdExpress.AreaExpress areaExpress = new ERP.DAL.ThirdExpress.AreaExpress();
            areaExpress.Add("440305", 3, 48);
            // View returns a SqlDataReader that the caller disposes, and the limit time is its
            // first column.
            using (SqlDataReader reader = areaExpress.View("440305", 3))
            {
                Assert.True(reader.Read());
                Assert.Equal(48, reader.GetInt32(0));
            }

            // The insert's parameter values arrive in the order area id, company id, limit time.
            Assert.Equal(new object[] { "440305", 3, 48 }, Server.Requests[0].Parameters.Select(p => p.Value));
            Assert.Equal("440305", Server.Requests[1]["@AreaID"]);
        }
    }
}
