/*
 * This test checks that VoucherSerialNumber.Get calls the number-generator procedure with type,
 * house and length inside a unit of work, and returns its @code output.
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

    public class VoucherSerialNumberTests : StandInTest
    {
        public VoucherSerialNumberTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void GetGivesTheGeneratedNumber()
        {
            Server.Procedure("ProcNoGenerateGet2", "@NoType varchar(10), @HouseCode varchar(20), @length int, @code varchar(20) output", c => new Answer { Outputs = { ["@code"] = "BS0042" } });

            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                Assert.Equal("BS0042", new VoucherSerialNumber().Get("BS", "SZ", 4));
                uow.Complete();
            }

            Request request = Server.Requests.Single();
            Assert.Equal("ProcNoGenerateGet2", request.Text);
            // The type, house and length come first, followed by the @code output.
            Assert.Equal(new object[] { "BS", "SZ", 4 }, request.Parameters.Take(3).Select(p => p.Value));
        }
    }
}
