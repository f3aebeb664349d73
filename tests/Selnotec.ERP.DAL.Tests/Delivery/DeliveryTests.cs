/*
 * Checks the delivery company DAL. List, insert and update go through procedures with their
 * arguments in order, and the in-use check returns the procedure's @Used output.
 */
using System;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Delivery
{
    public class DeliveryTests : StandInTest
    {
        public DeliveryTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void DeliveryCompaniesAreListedAddedUpdatedAndCheckedForUse()
        {
            Server.Procedure("ProcDeliveryCompanySelect", "@Condition nvarchar(1000)", call => Data.One("DeliveryCompanyName", "宅急送"));
            Server.Procedure("ProcDeliveryCompanyInsert", "@DeliveryCompanyName nvarchar(50), @CreateBy nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcDeliveryCompanyUpdate", "@DeliveryCompanyId int, @UpdateBy nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcDeliveryIdCheck", "@DeliveryId int, @Used int output", call => new Answer { Outputs = { ["@Used"] = 2 } });

            // Fully qualified because inside Selnotec.ERP.DAL.Tests.Delivery the bare name
            // Delivery resolves to the namespace.
            ERP.DAL.Delivery.Delivery delivery = new ERP.DAL.Delivery.Delivery();
            // The condition reaches @Condition untouched, leading space included.
            Assert.Equal("宅急送", delivery.GetDeliveryDataSet(" and IsValid=1").Tables[0].Rows[0][0]);
            delivery.InsertDeliveryCompany("宅急送", "admin");
            delivery.UpdateDeliveryCompany(7, "admin");
            // 2 is the @Used output registered above, handed back as the result.
            Assert.Equal(2, delivery.CheckDeliveryUsed(7));

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(" and IsValid=1", requests[0]["@Condition"]);
            // Only the name and the creator are sent, in that order.
            Assert.Equal(new object[] { "宅急送", "admin" }, requests[1].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 7, "admin" }, requests[2].Parameters.Select(p => p.Value));
            Assert.Equal(7, requests[3]["@DeliveryId"]);
        }
    }
}
