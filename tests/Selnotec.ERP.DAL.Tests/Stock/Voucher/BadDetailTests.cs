/*
 * Checks BadDetail's two insert procedures and three listings. AddByUnit runs inside a unit of
 * work that is disposed at the end of its using block with nothing committing it. Its recorded
 * request must show RolledBack, so that insert has to run in the unit of work's transaction.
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

    public class BadDetailTests : StandInTest
    {
        public BadDetailTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void LinesAreAddedAndListedInBothOrders()
        {
            Server.Procedure("ProcBadDetailInsertEx1", "@BadID nvarchar(20), @ProductCode varchar(20), @ProductName nvarchar(100), @Unit nvarchar(10), @Amount int, @Size nvarchar(20), @BadType varchar(200)", c => Answer.Affected(1));
            Server.Procedure("ProcBadDetailInsertExByUnitwork", "@BadID nvarchar(20), @ProductCode varchar(20), @Amount int, @BadType varchar(200), @Rs int output", c => new Answer { Outputs = { ["@Rs"] = 1 } });
            Server.Procedure("ProcBadDetailSelectByBadIDEx", "@BadID nvarchar(20)", c => Data.One("ProductCode", "P1"));
            // The two listing queries are told apart only by their ORDER BY column.
            Server.Query("ORDER BY QualityPos", c => Answer.Rows(Data.Table("ProductCode,QualityPos,BadTypeName", Data.Row("P1", null, "破损"))));
            Server.Query("ORDER BY ProductCode", c => Data.One("ProductCode", "P1"));

            var detail = new BadDetail();
            detail.Add("BC1", "P1", "衬衫", "件", 2, "L", "03");
            int rs;
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                // The @Rs output, 1, is returned even though the transaction is rolled back
                // afterwards.
                rs = detail.AddByUnit("BC1", "P2", 1, "04");
            }
            Assert.Equal(1, rs);
            Assert.Equal("P1", detail.GetDetailbyBadID("BC1").Tables[0].Rows[0]["ProductCode"]);
            // A null id is sent as an empty string, as checked below, and a NULL QualityPos comes
            // back as DBNull.Value.
            Assert.Equal(System.DBNull.Value, detail.GetDetailOrderByQualityPos(null).Tables[0].Rows[0]["QualityPos"]);
            Assert.Single(detail.GetDetailOrderByProductCode("BC1").Tables[0].Rows);

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "BC1", "P1", "衬衫", "件", 2, "L", "03" }, r[0].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "BC1", "P2", 1, "04" }, r[1].Parameters.Take(4).Select(p => p.Value));
            Assert.Equal(TransactionOutcome.RolledBack, r[1].Outcome);
            Assert.Equal("BC1", r[2]["@BadID"]);
            Assert.Equal("", r[3]["@BadID"]);
            Assert.Equal("BC1", r[4]["@BadID"]);
        }
    }
}
