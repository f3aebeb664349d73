/*
 * Checks that OrderSuitData adds suits, deletes them by row or for a whole order, and lists them,
 * each through its own procedure. Values must reach the procedures in argument order. The two list
 * procedures answer different SuitCodes, so each list assertion shows which procedure was reached.
 */
using System.Linq;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class OrderSuitDataTests : StandInTest
    {
        public OrderSuitDataTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void AddDeleteAndListTheSuitsOfAnOrder()
        {
            Server.Procedure("ProcOrderSuitInsert", "@FormCode bigint, @SuitRowNo int, @SuitCode nvarchar(50), @SuitName nvarchar(100), @VPrice decimal(18,2), @Price decimal(18,2)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderSuitDelete", "@FormCode bigint, @SuitRowNo int, @SuitCode nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderSuitDeleteByFormCode", "@FormCode bigint", call => Answer.Affected(2));
            Server.Procedure("ProcOrderSuitSelectByFormCode", "@FormCode bigint", call => Data.One("SuitCode", "S1"));
            Server.Procedure("ProcOrderSuitSelectByOrderDetail", "@FormCode bigint", call => Data.One("SuitCode", "S2"));

            OrderSuitData dal = new OrderSuitData();
            // The form code goes out as a bigint, hence the 2012345L in the expected values.
            dal.Add(2012345, 1, "S1", "夏季套装", 199m, 299m);
            // Deleting one row needs the form code, row number and suit code together.
            dal.Delete(2012345, 1, "S1");
            dal.Delete(2012345);

            Assert.Equal("S1", dal.ListByFormCode(2012345).First());
            Assert.Equal("S2", dal.ListByFormCodeFromOrderDetail(2012345).First());
            Assert.Equal(new object[] { 2012345L, 1, "S1", "夏季套装", 199m, 299m }, Server.Requests[0].Values());
            Assert.Equal(new object[] { 2012345L, 1, "S1" }, Server.Requests[1].Values());
            // From the third request on (the order-wide delete and both lists), each call carries
            // the order code as @FormCode.
            Assert.All(Server.Requests.Skip(2), r => Assert.Equal(2012345L, r["@FormCode"]));
        }
    }
}
