/*
 * Checks RefundLog's ways of writing an entry through ProcRefundLogEdit: on its own, inside a
 * passed transaction, inside the current unit of work, and outside any unit. Each sends the same
 * four values. QueryByRefundID reads the entries back with ProcRefundLogQuery.
 */
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Finance;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;
using RefundLogModel = Selnotec.ERP.Model.Financy.RefundLog;

namespace Selnotec.ERP.DAL.Tests.Finance
{
    public class RefundLogTests : StandInTest
    {
        public RefundLogTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void EntriesAreWrittenOnTheirOwnWithTheCallersWorkAndReadBackByRefund()
        {
            Server.Procedure("ProcRefundLogEdit", "@RefundID int, @Operater nvarchar(50), @IP nvarchar(50), @LogTxt nvarchar(500)", call => Answer.Affected(1));
            Server.Procedure("ProcRefundLogQuery", "@RefundID int", call => Answer.Rows(Data.Table("RefundID,LogTxt", Data.Row(call["@RefundID"], "退款"))));
            RefundLog log = new RefundLog();
            RefundLogModel entry = new RefundLogModel { RefundID = 52, Operater = "E01", IP = "10.0.0.1", LogTxt = "退款" };

            // Add without a transaction runs on its own, so this request records no transaction
            // outcome.
            log.Add(entry);
            using (SqlConnection conn = new SqlConnection(DBConn.ConnString))
            {
                conn.Open();
                using (SqlTransaction tran = conn.BeginTransaction())
                {
                    log.Add(entry, tran);
                    tran.Rollback();
                }
            }
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                log.Add(entry, null);
                uow.Complete();
            }
            // AddWithoutUnitWork also runs outside a transaction and records outcome None, like
            // the plain Add.
            log.AddWithoutUnitWork(entry);

            // The server echoes @RefundID into the row, so the entry read back is the one for
            // refund 52.
            Assert.Equal("退款", log.QueryByRefundID(52).Tables[0].Rows[0]["LogTxt"]);
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new[] { "ProcRefundLogEdit", "ProcRefundLogEdit", "ProcRefundLogEdit", "ProcRefundLogEdit", "ProcRefundLogQuery" }, r.Select(x => x.Text));
            Assert.All(r.Take(4), x => Assert.Equal(new object[] { 52, "E01", "10.0.0.1", "退款" }, x.Parameters.Select(p => p.Value)));
            // Outcomes in call order: plain Add none, passed transaction rolled back, unit of work
            // committed, AddWithoutUnitWork none.
            Assert.Equal(new[] { TransactionOutcome.None, TransactionOutcome.RolledBack, TransactionOutcome.Committed, TransactionOutcome.None }, r.Take(4).Select(x => x.Outcome));
            Assert.Equal(52, r[4]["@RefundID"]);
        }
    }
}
