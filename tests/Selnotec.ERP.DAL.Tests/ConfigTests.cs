/*
 * Checks the config data access class, which reads and writes settings only through stored
 * procedures. Add and Edit pass the id and the value, View returns the scalar as a string, and the
 * free transfer lookup takes an order time and returns a decimal. The second test fixes what the
 * reads give when the database has nothing.
 */
using System;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class ConfigTests : StandInTest
    {
        public ConfigTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AddEditViewAndFreeTransferGoThroughTheConfigProcedures()
        {
            Server.Procedure("ProcConfigInsert", "@ConfigId nvarchar(50), @ConfigValue nvarchar(500)", call => Answer.Affected(1));
            Server.Procedure("ProcConfigUpdate", "@ConfigId nvarchar(50), @ConfigValue nvarchar(500)", call => Answer.Affected(1));
            Server.Procedure("ProcConfigView", "@ConfigId nvarchar(50)", call => Answer.Scalar("value of " + call["@ConfigId"]));
            Server.Procedure("ProcConfigViewFreeTransferByOrderTime", "@OrderTime datetime", call => Answer.Scalar(99.5m));

            Config config = new Config();
            config.Add("FreeTransfer", "99");
            config.Edit("FreeTransfer", "100");

            Assert.Equal("value of FreeTransfer", config.View("FreeTransfer"));
            Assert.Equal(99.5m, config.ViewFreeTransferByOrderTime(new DateTime(2026, 12, 1)));
            Request[] requests = Server.Requests.ToArray();
            // Each request's text is just the procedure name, in call order.
            Assert.Equal(new[] { "ProcConfigInsert", "ProcConfigUpdate", "ProcConfigView", "ProcConfigViewFreeTransferByOrderTime" }, requests.Select(r => r.Text));
            Assert.Equal("99", requests[0]["@ConfigValue"]);
            Assert.Equal("100", requests[1]["@ConfigValue"]);
            Assert.Equal(new DateTime(2026, 12, 1), requests[3]["@OrderTime"]);
        }

        [Fact]
        public void ViewGivesEmptyAndZeroWhenTheDatabaseHasNoValue()
        {
            Server.Procedure("ProcConfigView", "@ConfigId nvarchar(50)", call => Answer.Empty);
            Server.Procedure("ProcConfigViewFreeTransferByOrderTime", "@OrderTime datetime", call => Answer.Scalar(DBNull.Value));

            // No result gives string.Empty and a DBNull scalar gives 0m, rather than null or an
            // exception.
            Assert.Equal(string.Empty, new Config().View("Missing"));
            Assert.Equal(0m, new Config().ViewFreeTransferByOrderTime(DateTime.Today));
        }
    }
}
