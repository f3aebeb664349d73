/*
 * Checks, through ReturnReason, how the DAL's unit of work groups statements. One test commits two
 * inserts under one transaction. The other shows a failed insert rolled back and the unit
 * released.
 */
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Order.AfterSales;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    /// <summary>
    /// The unit of work as the DAL uses it, through ReturnReason: InsertNewReasonType joins the
    /// caller's unit, InsertNewProductType opens its own.
    /// </summary>
    public class UnitOfWorkTests : StandInTest
    {
        public UnitOfWorkTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void WorkInsideOneUnitSharesOneConnectionAndTransactionCommittedOnComplete()
        {
            // One fragment answers both inserts, so the test tells them apart only by
            // @CategoryName.
            Server.Query("insert into ReturnReasonCategory", call => Answer.Affected(1));

            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                new ReturnReason().InsertNewReasonType("尺码不合适", "1");
                new ReturnReason().InsertNewReasonType("质量问题", "2");
                uow.Complete();
            }

            Assert.Equal(new object[] { "尺码不合适", "质量问题" }, Server.Requests.Select(r => r["@CategoryName"]));
            // Both inserts carry the same transaction id, and the next line rules out 0, so they
            // ran in one shared transaction.
            Assert.Single(Server.Requests.Select(r => r.TransactionId).Distinct());
            Assert.NotEqual(0, Server.Requests[0].TransactionId);
            Assert.All(Server.Requests, r => Assert.Equal(TransactionOutcome.Committed, r.Outcome));
        }

        [Fact]
        public void AUnitLeftWithoutCompleteCommitsNothingAndReleasesItsConnection()
        {
            // InsertNewProductType first reads the next code, 7 here, then inserts; the insert
            // fails with duplicate-key error 2627.
            Server.Query("select max(CodeNo)+1 from StatusCodeInfo", call => Answer.Scalar(7));
            Server.Query("insert into StatusCodeInfo", call => Answer.Fail(2627, "Violation of PRIMARY KEY constraint 'PK_StatusCodeInfo'."));

            // The SqlException reaches the caller rather than being swallowed by the method.
            SqlException error = Assert.Throws<SqlException>(() => new ReturnReason().InsertNewProductType("鞋", "admin"));

            Assert.Equal(2627, error.Number);
            Assert.Equal(2, Server.Requests.Count);
            // The select and the failed insert share one transaction, and the outcome recorded on
            // request 0 shows it was rolled back.
            Assert.Equal(Server.Requests[0].TransactionId, Server.Requests[1].TransactionId);
            Assert.Equal(TransactionOutcome.RolledBack, Server.Requests[0].Outcome);
            // The unit opened inside the method is gone even though the method exited by
            // exception.
            Assert.False(DBConn.IsInUnitOfWork);
        }
    }
}
