/*
 * Exercises the area courier data layer against scripted procedures: one add, two listings by area
 * and three kinds of delete. Each call issues exactly one procedure request. The test then checks
 * the returned rows, the parameters of each request in call order, and the procedure names held in
 * the recorded request text.
 */
using System.Data;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class AreaTransferDataTests : StandInTest
    {
        public AreaTransferDataTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AreaCouriersAreAddedListedAndDeletedByPairAreaOrCourier()
        {
            DataTable couriers = Data.Table("TransferID,TransferName", Data.Row(3, "顺丰"));
            // Add returns the @Result output bit, which is true here.
            Server.Procedure("ProcAreaTransferInsert", "@AreaID nvarchar(20), @TransferID nvarchar(20), @Result bit output", call => new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcAreaTransferDelete", "@AreaID nvarchar(20), @TransferID nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcAreaTransferDeleteByAreaID", "@AreaID nvarchar(20)", call => Answer.Affected(2));
            Server.Procedure("ProcAreaTransferDeleteByTransferID", "@TransferID nvarchar(20)", call => Answer.Affected(5));
            Server.Procedure("ProcAreaTransferSelectByAreaID", "@AreaID nvarchar(20)", call => Answer.Rows(couriers));
            Server.Procedure("ProcAreaTransferSelectByAreaIDNew", "@AreaID nvarchar(20)", call => Answer.Rows(couriers));

            AreaTransferData dal = new AreaTransferData();
            Assert.True(dal.Add("110105", "3"));
            DataSet listed = dal.ListByAreaID("110105");
            DataSet listedNew = dal.ListByAreaIDNew("110105");
            dal.Delete("110105", "3");
            dal.DelByAreaID("110105");
            dal.DelByTransferID("3");

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("顺丰", listed.Tables[0].Rows[0]["TransferName"]);
            Assert.Equal("顺丰", listedNew.Tables[0].Rows[0]["TransferName"]);
            // Only the first two parameters are compared, because the insert also carries the
            // @Result output.
            Assert.Equal(new object[] { "110105", "3" }, requests[0].Parameters.Take(2).Select(p => p.Value));
            // The two listings send only the area, while the delete by pair sends area and
            // courier.
            Assert.Equal(new object[] { "110105", "110105" }, new[] { requests[1]["@AreaID"], requests[2]["@AreaID"] });
            Assert.Equal(new object[] { "110105", "3" }, requests[3].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "110105", "3" }, new[] { requests[4]["@AreaID"], requests[5]["@TransferID"] });
            // This confirms one request per call in call order, so the index checks above line up
            // with Add, the two listings and the three deletes.
            Assert.Equal(new[] { "ProcAreaTransferInsert", "ProcAreaTransferSelectByAreaID", "ProcAreaTransferSelectByAreaIDNew", "ProcAreaTransferDelete", "ProcAreaTransferDeleteByAreaID", "ProcAreaTransferDeleteByTransferID" }, requests.Select(r => r.Text));
        }
    }
}
