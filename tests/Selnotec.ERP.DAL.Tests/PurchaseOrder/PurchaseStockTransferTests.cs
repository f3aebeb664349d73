/*
 * Checks PurchaseStockTransfer, which starts, confirms, updates and queries purchase batches. It
 * uses stored procedures for most writes and plain SQL text for the batch-code, log, status and
 * search queries. The tests check both the results mapped back from stub rows and how the writes
 * are grouped into transactions. Confirmation must commit together or roll back together and
 * report false, while a failed start rolls back every batch and throws. The search methods are
 * checked for the SQL conditions and parameters they build from optional criteria.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.PurchaseOrder;
using Selnotec.Services.Manufacture.Purchase.DTO;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.PurchaseOrder
{
    public class PurchaseStockTransferTests : StandInTest
    {
        public PurchaseStockTransferTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// Declares the four procedures used when batches are started and confirmed. Only the
        /// update answer is passed in, so the failure test can make the update fail while the other
        /// three still succeed.
        /// </summary>
        private void DeclareBatchWrites(Func<Call, Answer> update)
        {
            Server.Procedure("ProcPurchaseBatchProcessInsert", "@BatchCode varchar(30), @PurchaseCode varchar(20), @Boxs int, @StatusId int, @BatchProductType int, @CreateBy nvarchar(20)", Answer.Affected(1));
            Server.Procedure("ProcPurchaseBatchProcessLogInsert", "@BatchCode varchar(30), @ProcessType int, @ProcessOperator nvarchar(20)", Answer.Affected(1));
            Server.Procedure("ProcPurchaseBatchProcessUpdate", "@BatchCode varchar(30), @StatusId int, @Boxs int", update);
            Server.Procedure("ProcPurchaseUpdateStatus", "@PurchaseCode varchar(20)", Answer.Affected(1));
        }

        /// <summary>
        /// Two batches of purchase J1 that differ only in box count (2 and 4) and product type (1
        /// and 2). These differences let the assertions tell the two batches apart.
        /// </summary>
        private static List<PurchaseBatchDTO> Batches()
        {
            return new List<PurchaseBatchDTO>
            {
                new PurchaseBatchDTO { PurchaseBatchId = "J1_1", PurchaseId = "J1", Boxs = 2, StatusId = 3, BatchProductTypeId = 1, StaffName = "z4" },
                new PurchaseBatchDTO { PurchaseBatchId = "J1_2", PurchaseId = "J1", Boxs = 4, StatusId = 3, BatchProductTypeId = 2, StaffName = "z4" }
            };
        }

        [Fact]
        public void StartsConfirmsAndReadsBatches()
        {
            Server.Procedure("ProcPurchaseSelectByBatchStatus", "",
                Rows("PurchaseCode", Data.Row("J1")));
            Server.Procedure("ProcPurchaseDetailSelectByPurchaseCode", "@PurchaseCode varchar(20)", Rows("ProductCode", Data.Row("P1")));
            Server.Procedure("ProcPurchaseBatchProcessSelectByPurchaseCode", "@PurchaseCode varchar(20), @StatusId int", Rows("BatchCode", Data.Row("J1_1")));
            DeclareBatchWrites(call => Answer.Affected(1));
            // Plain SQL statements are registered by a fragment of their text rather than by a
            // procedure name.
            Server.Query("SELECT MAX(CAST((SUBSTRING(BatchCode", Answer.Scalar(12));
            Server.Query("SELECT pbpl.* FROM PurchaseBatchProcessLog pbpl WHERE pbpl.BatchCode=@BatchId",
                Rows("ProcessId,BatchCode,ProcessType,ProcessTime,ProcessOperator", Data.Row(9, "J1_1", 3, new DateTime(2012, 5, 1), "z4"), Data.Row(10, "J1_1", 4, null, "z2")));
            Server.Query("SELECT pbp.BatchCode, pbp.Status FROM PurchaseBatchProcess pbp WHERE pbp.PurchaseCode IN (@PurchaseCode0,@PurchaseCode1)",
                Rows("BatchCode,Status", Data.Row("J1_1", 3)));
            Server.Query("UPDATE PurchaseBatchProcess SET Boxs =@Boxs,Status = @Status WHERE BatchCode=@BatchCode INSERT INTO PurchaseBatchProcessLog", Answer.Affected(1));

            var dal = new PurchaseStockTransfer();
            // The numeric status 3 and supplier 12 arrive at the procedure as the strings "3" and
            // "12", under @StatusIdForm and @SupplierID.
            Assert.Equal("J1", dal.GetQcConfirmStartInfo(3, 12, "H1", "J1").First());
            Assert.Equal("P1", dal.GetDetailsByPurchaseCode("J1").First());
            Assert.Equal("J1_1", dal.GetBatchProcessByPurchaseCode("J1", 3).First());
            // One insert is issued per batch, in list order, and both are committed.
            dal.InsertPurchaseBatch(Batches());
            // Per batch, a log insert is followed by an update; a single status update for J1
            // comes last. For the two batches that makes five requests, checked below as one
            // transaction, with confirm[3] being the second batch's update carrying 4 boxes.
            Assert.True(dal.ConfirmPurchaseBatch(Batches()));
            // The scalar 12 is returned as an int. When the query yields DBNull the method gives
            // 0, as the last-but-two test shows.
            Assert.Equal(12, dal.GetMaxBatchCodeByPurchaseCode("J1"));
            IList<PurchaseBatchProcessLogDTO> logs;
            // QueryPurchaseBatchLog, QueryPurchase and QueryPurchaseBatchByPurchaseId are each
            // called inside a Data.UnitOfWork scope here.
            using (Data.UnitOfWork())
            {
                logs = dal.QueryPurchaseBatchLog("J1_1");
            }
            // The integer ProcessId column is mapped to a string. A null ProcessTime becomes
            // default(DateTime) rather than failing.
            Assert.Equal(new[] { "9", "10" }, logs.Select(l => l.ProcessId));
            Assert.Equal(new DateTime(2012, 5, 1), logs[0].ProcessTime);
            Assert.Equal(default(DateTime), logs[1].ProcessTime);
            // Each id in the list becomes its own numbered parameter. For two ids that gives
            // @PurchaseCode0 and @PurchaseCode1, and J2 lands in @PurchaseCode1.
            Assert.Equal("J1_1", dal.GetStatusByPurchaseIds(new List<string> { "J1", "J2" }).First());
            // A single SQL batch both updates the batch and inserts a log row. Status "4" goes to
            // @Status and StaffName "z2" goes to @ProcessOperator.
            Assert.True(dal.UpdatePurchaseBatch(new PurchaseBatchDTO { PurchaseBatchId = "J1_1", Boxs = 5, Status = "4", StaffName = "z2" }));

            var r = Server.Requests;
            var start = r.Single(q => q.Text == "ProcPurchaseSelectByBatchStatus");
            Assert.Equal("12", start["@SupplierID"]);
            Assert.Equal("3", start["@StatusIdForm"]);
            var inserts = r.Where(q => q.Text == "ProcPurchaseBatchProcessInsert").ToList();
            Assert.Equal(new object[] { 1, 2 }, inserts.Select(q => q["@BatchProductType"]));
            Assert.All(inserts, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
            var confirm = r.Where(q => q.Text == "ProcPurchaseBatchProcessLogInsert" || q.Text == "ProcPurchaseBatchProcessUpdate" || q.Text == "ProcPurchaseUpdateStatus").ToList();
            Assert.Equal(5, confirm.Count);
            Assert.Single(confirm.Select(q => q.TransactionId).Distinct());
            Assert.Equal("J1", confirm.Last()["@PurchaseCode"]);
            Assert.Equal(4, confirm[3]["@Boxs"]);
            Assert.Equal("J1", r.Single(q => q.Text.Contains("SUBSTRING(BatchCode"))["@PurchaseCode"]);
            var status = r.Single(q => q.Text.Contains("pbp.PurchaseCode IN"));
            Assert.Equal("J2", status["@PurchaseCode1"]);
            var update = r.Single(q => q.Text.Contains("UPDATE PurchaseBatchProcess"));
            Assert.Equal("4", update["@Status"]);
            Assert.Equal("z2", update["@ProcessOperator"]);
        }

        [Fact]
        public void AFailedConfirmationRollsBackAndReportsFalse()
        {
            // Every update in this test fails with SQL error 547, and so does the plain-SQL update
            // used by UpdatePurchaseBatch.
            DeclareBatchWrites(call => Answer.Fail(547, "conflict"));
            Server.Query("UPDATE PurchaseBatchProcess SET Boxs", Answer.Fail(547, "conflict"));

            var dal = new PurchaseStockTransfer();
            // Both methods turn the database error into a false result instead of letting it
            // escape.
            Assert.False(dal.ConfirmPurchaseBatch(Batches()));
            Assert.False(dal.UpdatePurchaseBatch(new PurchaseBatchDTO { PurchaseBatchId = "J1_1" }));

            var confirm = Server.Requests.Where(q => q.IsProcedure).ToList();
            // Only the first log insert and the failing update are reached; the remaining writes
            // and the status update are never sent. Both sent requests are rolled back.
            Assert.Equal(new[] { "ProcPurchaseBatchProcessLogInsert", "ProcPurchaseBatchProcessUpdate" }, confirm.Select(q => q.Text));
            Assert.All(confirm, q => Assert.Equal(TransactionOutcome.RolledBack, q.Outcome));
        }

        [Fact]
        public void AFailedStartRollsBackEveryBatch()
        {
            DeclareBatchWrites(call => Answer.Affected(1));
            // This replaces the earlier insert stub so that only the second batch, J1_2, fails
            // with a duplicate-key error.
            Server.Procedure("ProcPurchaseBatchProcessInsert", "@BatchCode varchar(30), @PurchaseCode varchar(20), @Boxs int, @StatusId int, @BatchProductType int, @CreateBy nvarchar(20)",
                call => (string)call["@BatchCode"] == "J1_2" ? Answer.Fail(2627, "duplicate") : Answer.Affected(1));

            // Unlike confirmation, a failed start lets the exception reach the caller.
            Assert.ThrowsAny<Exception>(() => new PurchaseStockTransfer().InsertPurchaseBatch(Batches()));

            // Both inserts were sent, and the first one, which succeeded on its own, is still
            // rolled back with the second.
            Assert.Equal(2, Server.Requests.Count);
            Assert.All(Server.Requests, q => Assert.Equal(TransactionOutcome.RolledBack, q.Outcome));
        }

        [Fact]
        public void MaxBatchCodeIsZeroWithoutBatches()
        {
            Server.Query("SELECT MAX(CAST((SUBSTRING(BatchCode", Answer.Scalar(DBNull.Value));

            Assert.Equal(0, new PurchaseStockTransfer().GetMaxBatchCodeByPurchaseCode("J9"));
        }

        [Fact]
        public void QueryPurchaseBuildsConditionsFromCriteria()
        {
            // The stub is keyed by the FactoryName aggregate alias in the query text. The second
            // row leaves Boxs, the confirmation fields and the remark null to exercise the null
            // mappings.
            Server.Query("max(f.FactoryName)FactoryName", Rows(
                "PurchaseCode,SupplierName,Boxs,PurchaseStatus,TotalQuantity,HouseInCode,ContractCode,CreateBy,CreateTime,Remark,ArriveConfirmRecoder,ArriveConfirmTime,ArriveConfirmComment,FactoryName",
                Data.Row("J1", "z4", 3, 2, 40, "H1", "C1", "z2", new DateTime(2012, 1, 2), "r", "z1", new DateTime(2012, 1, 5), "ok", "z3"),
                Data.Row("J2", "z4", null, 1, 10, "H2", "C1", "z2", new DateTime(2012, 1, 3), null, null, null, null, null)));

            var dal = new PurchaseStockTransfer();
            IList<PurchaseDTO> all;
            using (Data.UnitOfWork())
            {
                // HouseId "'A1', B2" is split on commas with quotes and spaces removed, which
                // gives the two parameters @HouseId0 = A1 and @HouseId1 = B2. Each other set field
                // adds one "and" condition. The time range is written into the text as a quoted
                // literal against ArriveConfirmTime.
                all = dal.QueryPurchase(new BatchQueryCriteriaDTO
                {
                    PurchaseId = "J1", SupplierId = "12", TransferHouseId = "T1", HouseId = "'A1', B2",
                    BeginTime = new DateTime(2012, 1, 1), EndTime = new DateTime(2012, 2, 1)
                });
                // With no criteria set, no condition is appended and no parameter is bound, so the
                // text ends directly at GROUP BY.
                dal.QueryPurchase(new BatchQueryCriteriaDTO());
            }

            Assert.Equal(40, all[0].TotalQuantity);
            Assert.Equal(3, all[0].Boxs);
            // The integer status column is mapped to the string "2". In the second row, a null
            // Boxs becomes 0 and a null ArriveConfirmTime becomes default(DateTime).
            Assert.Equal("2", all[0].PurchaseStatus);
            Assert.Equal(new DateTime(2012, 1, 5), all[0].ArriveConfirmTime);
            Assert.Equal(0, all[1].Boxs);
            Assert.Equal(default(DateTime), all[1].ArriveConfirmTime);
            var full = Server.Requests[0];
            Assert.Contains("and p.PurchaseCode = @PurchaseId and p.SupplierID = @SupplierId and p.ReceivingHouse = @TransferHouseId and p.HouseCode in (@HouseId0,@HouseId1)", full.Text);
            Assert.Contains("and p.ArriveConfirmTime >= '", full.Text);
            Assert.Equal("A1", full["@HouseId0"]);
            Assert.Equal("B2", full["@HouseId1"]);
            Assert.Equal("T1", full["@TransferHouseId"]);
            var none = Server.Requests[1];
            Assert.Empty(none.Parameters);
            Assert.DoesNotContain(" and p.", none.Text);
            Assert.EndsWith("GROUP BY p.PurchaseCode", none.Text);
        }

        [Fact]
        public void QueryBatchesAddsOptionalFilters()
        {
            Server.Query("FROM PurchaseBatchProcess pbp JOIN Purchase p", Rows("BatchCode,PurchaseCode,Status,BatchProductType,Boxs,CreateBy,CreateTime",
                Data.Row("J1_1", "J1", 3, 1, 2, "z4", new DateTime(2012, 3, 4)), Data.Row("J1_2", "J1", 3, 1, null, "z4", null)));

            var dal = new PurchaseStockTransfer();
            IList<PurchaseBatchDTO> batches;
            using (Data.UnitOfWork())
            {
                // A batch id and a status each add one AND condition after the purchase filter,
                // bound as @BatchId and @Status.
                batches = dal.QueryPurchaseBatchByPurchaseId("J1", "J1_1", "3");
                // An empty batch id and a null status are both skipped, leaving only @PurchaseId.
                dal.QueryPurchaseBatchByPurchaseId("J1", "", null);
            }

            Assert.Equal(2, batches[0].Boxs);
            Assert.Equal("3", batches[0].Status);
            Assert.Equal(new DateTime(2012, 3, 4), batches[0].CreateTime);
            // A null Boxs in the second row maps to 0. Its null CreateTime is not asserted.
            Assert.Equal(0, batches[1].Boxs);
            var filtered = Server.Requests[0];
            Assert.EndsWith("Where pbp.PurchaseCode=@PurchaseId AND pbp.BatchCode= @BatchId AND pbp.Status=@Status", filtered.Text);
            Assert.Equal("J1_1", filtered["@BatchId"]);
            Assert.Equal("3", filtered["@Status"]);
            Assert.EndsWith("Where pbp.PurchaseCode=@PurchaseId", Server.Requests[1].Text);
            Assert.Single(Server.Requests[1].Parameters);
        }
    }
}
