/*
 * Checks that List returns the rows of the transfer list procedure. Add must return the
 * procedure's @Result output, which the declared answer sets true only for the way "EMS".
 */
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class TransferDataTests : StandInTest
    {
        public TransferDataTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void ListReadsTheTransfersAndAddGivesTheProcedureFlag()
        {
            Server.Procedure("ProcTransferList", "", call => Answer.Rows(Data.Table("TransferID,TransferWay", Data.Row("01", "快递"))));
            Server.Procedure("ProcTransferInsert", "@TransferID nvarchar(10), @TransferWay nvarchar(50), @TransferPrice decimal(18,2), @Result bit output", call => Data.Outputs("@Result", "EMS".Equals(call["@TransferWay"])));

            TransferData dal = new TransferData();
            Assert.Equal("快递", dal.List().Tables[0].Rows[0]["TransferWay"]);
            Assert.True(dal.Add("02", "EMS", 20m));
            Assert.False(dal.Add("01", "快递", 10m));
            // Request 1 is the first Add, since List ran first; the @Result output goes out
            // without a value, as DBNull.
            Assert.Equal(new object[] { "02", "EMS", 20m, System.DBNull.Value }, Server.Requests[1].Values());
        }
    }
}
