/*
 * Checks the area-to-warehouse mapping. Edit sends the area and house code to an insert procedure.
 * GetStorehouse reads the house back from an output parameter and gives an empty string when that
 * output is DBNull.
 */
using System;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class AreaStorehouseTests : StandInTest
    {
        public AreaStorehouseTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AnAreaIsMappedToAHouseAndItsHouseIsReadBackOrEmptyWhenUnmapped()
        {
            object house = "0101";
            Server.Procedure("ProcAreaStorehouseInsert", "@AreaID nvarchar(20), @HouseCode nvarchar(10)", call => Answer.Affected(1));
            // The answer reads house each time it is called, so setting house to DBNull.Value
            // below changes only the second lookup.
            Server.Procedure("ProcAreaStorehouseGetHousecode", "@AreaID nvarchar(20), @HouseCode nvarchar(10) output", call => new Answer { Outputs = { ["@HouseCode"] = house } });

            AreaStorehouse dal = new AreaStorehouse();
            dal.Edit("110105", "0101");
            string mapped = dal.GetStorehouse("110105");
            house = DBNull.Value;
            string unmapped = dal.GetStorehouse("999999");

            Assert.Equal(new[] { "0101", "" }, new[] { mapped, unmapped });
            Assert.Equal(new object[] { "110105", "0101" }, Server.Requests[0].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "110105", "999999" }, new[] { Server.Requests[1]["@AreaID"], Server.Requests[2]["@AreaID"] });
        }
    }
}
