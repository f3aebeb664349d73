/*
 * Tests that OrderCancelData.Add calls the cancel procedure with its arguments. A reason longer
 * than 300 characters must be cut to its first 300, the size of @Reason.
 */
using System;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class OrderCancelDataTests : StandInTest
    {
        public OrderCancelDataTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void AddSendsTheCancellationWithTheReasonCutTo300Characters()
        {
            Server.Procedure("ProcOrderCancelInsert", "@FormCode bigint, @Operater nvarchar(50), @IP varchar(20), @ReasonID varchar(20), @Reason nvarchar(300)", call => Answer.Affected(1));

            new OrderCancelData().Add(2012345, "客服A", "10.0.0.1", "3", "太贵", DateTime.Now);
            new OrderCancelData().Add(2012346, "客服A", "10.0.0.1", "3", new string('长', 320), DateTime.Now);

            // Only five values are sent, so the date given to Add does not reach the procedure.
            Assert.Equal(new object[] { 2012345L, "客服A", "10.0.0.1", "3", "太贵" }, Server.Requests[0].Values());
            Assert.Equal(new string('长', 300), Server.Requests[1]["@Reason"]);
        }
    }
}
