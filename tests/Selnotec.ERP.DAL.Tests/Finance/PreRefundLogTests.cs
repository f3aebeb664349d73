/*
 * Shows where PreRefundLog sends the ProcPreRefundLogEdit request. Add uses the SqlTransaction it
 * is given, or the ambient unit of work when that argument is null. AddWithoutUnitWork writes with
 * no transaction at all.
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
    public class PreRefundLogTests : StandInTest
    {
        public PreRefundLogTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void EntriesGoWithTheGivenTransactionOrTheCurrentConnection()
        {
            Server.Procedure("ProcPreRefundLogEdit", "@RefundID int, @Operater nvarchar(50), @IP nvarchar(50), @LogTxt nvarchar(500)", call => Answer.Affected(1));
            PreRefundLog log = new PreRefundLog();
            RefundLogModel entry = new RefundLogModel { RefundID = 41, Operater = "E01", IP = "10.0.0.1", LogTxt = "审核" };

            using (SqlConnection conn = new SqlConnection(DBConn.ConnString))
            {
                conn.Open();
                using (SqlTransaction tran = conn.BeginTransaction())
                {
                    // The entry joins the caller's transaction, so rolling it back marks this
                    // request as rolled back.
                    log.Add(entry, tran);
                    tran.Rollback();
                }
            }
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                // With a null transaction the call enlists in the open unit of work, which commits
                // on Complete under a different transaction id from the first.
                log.Add(entry, null);
                uow.Complete();
            }
            // Operater and IP are left unset here and go to the server as DBNull.Value.
            // Transaction id 0 marks a request made outside any transaction.
            log.AddWithoutUnitWork(new RefundLogModel { RefundID = 42, LogTxt = "取消" });

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { 41, "E01", "10.0.0.1", "审核" }, r[0].Parameters.Select(p => p.Value));
            Assert.Equal(TransactionOutcome.RolledBack, r[0].Outcome);
            Assert.Equal(TransactionOutcome.Committed, r[1].Outcome);
            Assert.NotEqual(r[0].TransactionId, r[1].TransactionId);
            Assert.Equal(new object[] { 42, System.DBNull.Value, System.DBNull.Value, "取消" }, r[2].Parameters.Select(p => p.Value));
            Assert.Equal(0, r[2].TransactionId);
        }
    }
}
