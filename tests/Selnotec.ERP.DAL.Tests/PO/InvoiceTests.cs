/*
 * Runs the purchasing Invoice data class against a scripted SQL Server. Each test declares the
 * procedures and queries the server answers, calls Invoice, and then checks the recorded requests
 * in order: their parameters, transaction id, and commit or rollback outcome. DeclareInsert and
 * NewInvoice set up the insert path shared by the first two tests, so the request indices there
 * depend on the exact order in which Insert sends its commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.PO;
using Selnotec.ERP.Model.PO;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.PO
{
    public class InvoiceTests : StandInTest
    {
        public InvoiceTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// Scripts the commands Insert is expected to send: a sequence read answering 88, one
        /// insert procedure per invoice line, and the PayInfo update. The update's affected-row
        /// count is noticesUpdated; 2 leads to a commit below and 0 to a rollback.
        /// </summary>
        private void DeclareInsert(int noticesUpdated)
        {
            Server.Procedure("get_cur_seq", "", Answer.Scalar(88));
            Server.Procedure("ProcInvoiceInsert", "@InvoiceSerialNo int, @InvoiceSubNo int, @InvoiceNo varchar(20), @InvoiceDate datetime, @SupplierID int, @ShouldMoney decimal(18,2), @RealMoney decimal(18,2), @ShouldTax decimal(18,2), @RealTax decimal(18,2), @InTaxRate decimal(18,4), @Recorder nvarchar(20), @UseMoney decimal(18,2)",
                Answer.Affected(1));
            // The query fragment contains serial 88, so it only matches if Insert reuses the
            // number returned by get_cur_seq.
            Server.Query("update PayInfo set flag=3,InvoiceSerialNo=88, InvoiceConfirmBy = @Oper", Answer.Affected(noticesUpdated));
        }

        /// <summary>
        /// Two lines whose amounts add up to the header: 70 + 47 = 117 money and 10 + 7 = 17 tax.
        /// </summary>
        private static InvoiceInfo NewInvoice()
        {
            return new InvoiceInfo
            {
                SupplierID = 7, ShouldMoney = 117m, ShouldTax = 17m, InTaxRate = 0.17m, Recorder = "z2",
                SubList = new List<InvoiceSub>
                {
                    new InvoiceSub { SubNo = 1, InvoiceNo = "N1", InvoiceDate = new DateTime(2012, 5, 1), RealMoney = 70m, RealTax = 10m, UseMoney = 70m },
                    new InvoiceSub { SubNo = 2, InvoiceNo = "N2", InvoiceDate = new DateTime(2012, 5, 2), RealMoney = 47m, RealTax = 7m, UseMoney = 47m }
                }
            };
        }

        [Fact]
        public void RecordsInvoicesAgainstNoticesAndReadsThem()
        {
            DeclareInsert(2);
            Server.Query("FROM Invoice where SupplierId=7 and Flag=1", Rows("InvoiceNo", Data.Row("N1")));
            Server.Query("where p.ContractCode=@ContractCode and v.Flag=1", Rows("InvoiceNo", Data.Row("N2")));
            Server.Query("where p.PayInfoSerialNo=5 and v.Flag=1", Rows("InvoiceNo,Amount", Data.Row("N3", 4)));
            Server.Query("where v.SupplierId=7 and v.Flag=1", Rows("SerialNo,diff", Data.Row(11, 5m)));
            // Answers the batch that Cancel sends for serial 88.
            Server.Query("UPDATE PayInfo SET Flag=1 WHERE InvoiceSerialNo=88 and Flag=2;", Answer.Affected(3));

            var dal = new Invoice();
            var invoice = NewInvoice();
            // The notice ids are passed as strings and come back quoted in the PayInfo update.
            Assert.True(dal.Insert(invoice, new List<string> { "5", "6" }, "z1"));
            // Insert writes the sequence value back onto the model it was given.
            Assert.Equal(88, invoice.SerialNo);
            Assert.Equal("N1", dal.GetUnpaid(7).First());
            Assert.Equal("N2", dal.GetUnpaid("C1").First());
            Assert.Equal(4, dal.GetInvoiceByPayInfoId(5).Rows[0]["Amount"]);
            Assert.Equal(5m, dal.GetDeductionTerms(7).Rows[0]["diff"]);
            dal.Cancel(new[] { 88 });

            // Requests are recorded in call order: 0 is the sequence read, 1 and 2 are the line
            // inserts, 3 is the notice update, 4 to 7 are the four reads, and the last is Cancel.
            var r = Server.Requests;
            var writes = r.Take(4).ToList();
            Assert.Equal(new object[] { 1, 2 }, writes.Skip(1).Take(2).Select(q => q["@InvoiceSubNo"]));
            // The second line insert carries header values (serial 88, ShouldMoney 117) next to
            // its own line values (N2, UseMoney 47).
            Assert.Equal(88, writes[2]["@InvoiceSerialNo"]);
            Assert.Equal("N2", writes[2]["@InvoiceNo"]);
            Assert.Equal(117m, writes[2]["@ShouldMoney"]);
            Assert.Equal(47m, writes[2]["@UseMoney"]);
            Assert.Contains("where PayInfoSerialNo in ('5','6')", writes[3].Text);
            Assert.Contains("WHERE pp.flag = 3 and pp.PayInfoSerialNo in ('5','6')", writes[3].Text);
            Assert.Equal("z1", writes[3]["@Oper"]);
            // All four writes run in one transaction and commit together.
            Assert.All(writes, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
            Assert.Single(writes.Select(q => q.TransactionId).Distinct());
            Assert.Equal("C1", r[5]["@ContractCode"]);
            Assert.Equal(TransactionOutcome.Committed, r.Last().Outcome);
        }

        [Fact]
        public void NoNoticeUpdatedRollsTheInvoiceBack()
        {
            DeclareInsert(0);

            // A null operator is sent as an empty @Oper, as the next lines check.
            Assert.False(new Invoice().Insert(NewInvoice(), new List<string> { "9" }, null));

            // Nothing runs after the update that touched zero notices, and every earlier write is
            // rolled back.
            Assert.Equal(4, Server.Requests.Count);
            Assert.Equal("", Server.Requests[3]["@Oper"]);
            Assert.All(Server.Requests, q => Assert.Equal(TransactionOutcome.RolledBack, q.Outcome));
        }

        [Fact]
        public void CancelRunsOneBatchForAllInvoicesAndRollsBackOnFailure()
        {
            Server.Query("UPDATE PayInfo SET Flag=1 WHERE InvoiceSerialNo=1 and Flag=2;", Answer.Affected(2));
            Server.Query("UPDATE PayInfo SET Flag=1 WHERE InvoiceSerialNo=3 and Flag=2;", Answer.Fail(547, "conflict"));

            var dal = new Invoice();
            // Two serials go into one batch, so the whole test records just two requests.
            dal.Cancel(new[] { 1, 2 });
            Assert.ThrowsAny<Exception>(() => dal.Cancel(new[] { 3 }));

            var r = Server.Requests;
            Assert.Equal(2, r.Count);
            // The batch for serial 2 resets the flag and restores the balance only when @@ROWCOUNT
            // shows that rows changed.
            Assert.Contains("InvoiceSerialNo=2 and Flag=1; IF @@ROWCOUNT>0 UPDATE si set Balance=Balance+i.RealMoney", Data.Squeeze(r[0].Text));
            Assert.Equal(TransactionOutcome.Committed, r[0].Outcome);
            // The failing batch for serial 3 throws, and its transaction is rolled back.
            Assert.Equal(TransactionOutcome.RolledBack, r[1].Outcome);
        }
    }
}
