/*
 * Checks that StorageLog.Add makes exactly one call to ProcStorageLogInsert with its seven
 * arguments bound in declared order.
 */
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock
{
    using Selnotec.ERP.DAL.Stock;

    public class StorageLogTests : StandInTest
    {
        public StorageLogTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void AddSendsTheSevenValuesInOrder()
        {
            Server.Procedure("ProcStorageLogInsert", "@LogID varchar(20), @HouseCode varchar(20), @FormCode varchar(20), @ProductCode varchar(20), @ProductName nvarchar(100), @Amount int, @LogType int", c => Answer.Affected(1));

            // The negative amount -2 must reach the procedure unchanged.
            new StorageLog().Add("L1", "SZ", "F9", "P1", "衬衫", -2, 1);

            Request request = Server.Requests.Single();
            Assert.Equal("ProcStorageLogInsert", request.Text);
            Assert.Equal(new object[] { "L1", "SZ", "F9", "P1", "衬衫", -2, 1 }, request.Parameters.Select(p => p.Value));
        }
    }
}
