/*
 * Checks that BatchPick.GetPrintTable calls the print procedure once, inside a unit of work, with
 * the batch code and house code in that order. The procedure answers two result sets, and the
 * method must return only the first, whose row holds P1.
 */
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class BatchPickTests : StandInTest
    {
        public BatchPickTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void GetPrintTableGivesTheFirstTableOfTheWave()
        {
            Server.Procedure("ProcOrderDetailPrintByBatchPickCode", "@batchPickCode varchar(20), @housecode varchar(20)", c => Answer.Rows(Data.Table("ProductCode,Amount", Data.Row("P1", 2)), Data.Table("Other", Data.Row(1))));

            System.Data.DataTable table;
            // The call runs inside a unit of work, which the using block disposes once the table
            // is returned.
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                table = new BatchPick().GetPrintTable("BP01", "SZ");
            }

            Assert.Equal("P1", table.Rows[0]["ProductCode"]);
            Assert.Equal(new object[] { "BP01", "SZ" }, Server.Requests.Single().Parameters.Select(p => p.Value));
        }
    }
}
