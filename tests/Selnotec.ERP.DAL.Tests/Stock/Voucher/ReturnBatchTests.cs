/*
 * Checks how the ReturnBatch data access sends batch edits, batch queries and in-house log inserts
 * to SQL Server, using procedures and statements scripted on Server. The first test edits a head
 * and a detail, then queries a batch and writes a log inside one unit of work, and reads the
 * recorded requests back in send order. The second test shows which statement each reader call
 * picks for each type argument.
 */
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;
    using Selnotec.ERP.Model.Stock.Voucher;

    public class ReturnBatchTests : StandInTest
    {
        private const string Query = "@Index int, @BatchNo varchar(20)";

        public ReturnBatchTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void BatchesAreEditedQueriedAndLogged()
        {
            Server.Procedure("ProcReturnsBatchHeadEdit", "@Index int, @BatchNo varchar(20), @Remark nvarchar(200), @CreatMan varchar(20), @UpdateMan varchar(20), @HouseCode varchar(20), @Result bit output, @BatchType int", c => new Answer { Outputs = { ["@Result"] = true } });
            // The detail handler answers false while the head handler answers true, so the asserts
            // show each method returns the procedure's @Result rather than a fixed value.
            Server.Procedure("ProcReturnsBatchDetailEdit", "@Index int, @BatchNo varchar(20), @ReturnsCode varchar(20), @CreatMan varchar(20), @UpdateMan varchar(20), @Status int, @Result bit output", c => new Answer { Outputs = { ["@Result"] = false } });
            // The handler echoes @Index into the returned row, so reading back 3 or 4 proves the
            // index argument was bound.
            Server.Procedure("ProcReturnsBatchQuery", Query, c => Answer.Rows(Data.Table("BatchNo,Index", Data.Row("PC1", c["@Index"]))));
            Server.Query("INSERT INTO ReturnBatchInStoreLog", c => Answer.Affected(1));

            var batch = new ReturnBatch();
            Assert.True(batch.EditHead(1, new ReturnBatchHead { BatchNo = "PC1", CreatMan = "c", UpdateMan = "u", HouseCode = "SZ", BatchType = 1 }));
            Assert.False(batch.EditDetail(2, new ReturnBatchDetail { BatchNo = "PC1", ReturnsCode = "TH1", CreatMan = "c", UpdateMan = "u", Status = 1 }));
            Assert.Equal(3, batch.QueryBatch(3, "PC1").Tables[0].Rows[0]["Index"]);
            // QueryBatchWithUnitWork and AddLog must run inside this unit of work; the asserts
            // expect both requests to share one transaction that is committed by Complete.
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                Assert.Equal(4, batch.QueryBatchWithUnitWork(4, "PC1").Tables[0].Rows[0]["Index"]);
                batch.AddLog(new ReturnBatchInHouseLog { BatchNo = "PC1", ProductCode = "P1", Quantity = 5, NormalQuantity = 3, ReturnBroken = 1, NoReturnBrokenA = 1, NoReturnBrokenB = 0 }, "oper");
                uow.Complete();
            }

            // Requests come back in send order: head edit, detail edit, QueryBatch, the
            // unit-of-work query, then the log insert.
            Request[] r = Server.Requests.ToArray();
            // Remark is never set on the head, yet the third parameter is expected to be an empty
            // string rather than null.
            Assert.Equal(new object[] { 1, "PC1", "", "c", "u", "SZ" }, r[0].Parameters.Take(6).Select(p => p.Value));
            Assert.Equal(1, r[0]["@BatchType"]);
            Assert.Equal(new object[] { 2, "PC1", "TH1", "c", "u", 1 }, r[1].Parameters.Take(6).Select(p => p.Value));
            Assert.Equal(new object[] { 4, "PC1" }, r[3].Parameters.Select(p => p.Value));
            // The log insert binds the batch and product codes, then the five quantities in
            // declaration order, then the operator passed as the second argument.
            Assert.Equal(new object[] { "PC1", "P1", 5, 3, 1, 1, 0, "oper" }, r[4].Parameters.Select(p => p.Value));
            Assert.Equal(r[3].TransactionId, r[4].TransactionId);
            Assert.Equal(TransactionOutcome.Committed, r[4].Outcome);
        }

        [Fact]
        public void PrintAndExportReadTheBatchByItsType()
        {
            Server.Procedure("ProcReturnsBatchQuery", Query, c => Data.One("ProductCode", "P6"));
            Server.Query("join returnsdetail rd on rf.returnscode = rd.returnscode", c => Data.One("ProductCode", "P0"));
            Server.Query("JOIN ReturnBatchDetailAbnormity rbd", c => Data.One("ProductCode", "PA"));

            var batch = new ReturnBatch();
            // Each reader is disposed by the using block after its first row is read. The four
            // results, P0, P6, P0 and PA, show which statement each call picked.
            var read = new[] { batch.GetReaderByBatchNo(0, "PC1"), batch.GetReaderByBatchNo(1, "PC1"), batch.ExportByBatchNo(0, "PC1"), batch.ExportByBatchNo(1, "PC1") }
                .Select(reader => { using (reader) { reader.Read(); return reader["ProductCode"]; } }).ToArray();

            Assert.Equal(new object[] { "P0", "P6", "P0", "PA" }, read);
            Request[] r = Server.Requests.ToArray();
            Assert.Contains("and rbh.status = 2", r[0].Text);
            Assert.Equal("PC1", r[0]["@BatchNo"]);
            // For type 1, GetReaderByBatchNo calls the batch procedure with index 6, whatever
            // index its caller would use elsewhere.
            Assert.Equal(new object[] { 6, "PC1" }, r[1].Parameters.Select(p => p.Value));
            // Export with type 0 matches the same returnsdetail join as the type 0 reader. It
            // leaves out the rbh.status filter and filters on rbd.status instead.
            Assert.DoesNotContain("rbh.status = 2", r[2].Text);
            Assert.Contains("rbd.status = 1", r[2].Text);
            Assert.Equal("PC1", r[3]["@BatchNo"]);
        }
    }
}
