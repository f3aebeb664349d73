/*
 * Tests the pay notice data class. Add inserts a notice through a procedure, reads the new id from
 * an output, and then ties purchase lines and contract terms to it, all inside the caller's unit
 * of work. The read, print and settle methods map rows into PayNoticeInfo and send the expected
 * filters. Statements are matched by text fragment, so each declared fragment must appear in the
 * SQL the class sends. Several checks depend on request indexes, which follow the call order
 * within each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.PO;
using Selnotec.ERP.Model.PO;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.PO
{
    public class PayNoticeTests : StandInTest
    {
        public PayNoticeTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// Column list shared by the notice queries; the invoice test appends two more columns to
        /// it.
        /// </summary>
        private const string NoticeColumns = "PayInfoSerialNo,InTaxRate,TotalUnitPrice,AssureMoneySum,Tax,TermMoneyWithTax,TermMoneyWithoutTax,PrintFirstTime,PrintLastTime,PrintCount,Printer,Comments,ConfirmBy,ConfirmTime,InvoiceConfirmBy,InvoiceConfirmTime,PrePaySum,supplierId,SupplierName,StatusName";

        private static readonly DateTime Printed = new DateTime(2012, 4, 1);

        /// <summary>
        /// Two rows. The first fills every column. The second leaves the confirm, invoice, prepay
        /// and supplier columns null, so the mapping of nulls can be checked.
        /// </summary>
        private static Answer Notices()
        {
            return Answer.Rows(Data.Table(NoticeColumns,
                Data.Row(5, 0.17m, 100m, 3m, 14.53m, 50m, 42.74m, Printed, Printed.AddDays(1), 2, "z5", "c", "z2", Printed.AddDays(2), "z1", Printed.AddDays(3), 8m, 7, "z3", "1"),
                Data.Row(6, 0.17m, 10m, 0m, 1m, 0m, 0m, Printed, Printed, 0, "z5", null, null, null, null, null, null, null, null, null)));
        }

        private void DeclareAdd()
        {
            Server.Procedure("ProcPayInfoInsert", "",
                new Answer { Outputs = { ["@id"] = 55 } });
            Server.Query("update Contract_Purchase set Flag=3,PayInfoSerialNo=55 where PurchaseCode in (@PurchaseCode0,@PurchaseCode1);", Answer.Affected(4));
            Server.Query("UPDATE Contract_TermDetail SET GatheringFlag=2,IsMinus=1, PayInfoSerialNo=55 WHERE SerialNo in (@Term0,@Term1)", Answer.Affected(2));
        }

        /// <summary>
        /// Runs Add in a fresh unit of work and completes it only when asked, so tests can check
        /// both commit and rollback. The notice's Id is already 55 before completion.
        /// </summary>
        private static void Add(bool complete)
        {
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                var notice = new PayNoticeInfo { ContractCode = "C1", SupplierID = 7, InTaxRate = 0.17m, TotalSum = 100m, Tax = 14.53m, Printer = "z5", Comments = "c" };
                new PayNotice().Add(notice, new List<string> { "J1", "B1" }, new List<string> { "11", "12" });
                Assert.Equal(55, notice.Id);
                if (complete)
                {
                    uow.Complete();
                }
            }
        }

        [Fact]
        public void AddTiesPurchasesAndTermsToTheNewNoticeInTheCallersTransaction()
        {
            DeclareAdd();

            Add(true);

            var r = Server.Requests;
            Assert.Equal(3, r.Count);
            Assert.Equal("C1", r[0]["@ContractCode"]);
            Assert.Equal(100m, r[0]["@TotalUnitPrice"]);
            Assert.Equal("B1", r[1]["@PurchaseCode1"]);
            Assert.Equal("11", r[2]["@Term0"]);
            Assert.Equal("12", r[2]["@Term1"]);
            // A nonzero id shows the statements ran in a transaction. All three sharing it and
            // committing shows Add joined the unit of work's transaction.
            Assert.NotEqual(0, r[0].TransactionId);
            Assert.All(r, q => Assert.Equal(r[0].TransactionId, q.TransactionId));
            Assert.All(r, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
        }

        [Fact]
        public void AddIsUndoneWithTheCallersTransaction()
        {
            DeclareAdd();

            // Leaving the unit of work without Complete must roll back all three statements.
            Add(false);

            Assert.Equal(3, Server.Requests.Count);
            Assert.All(Server.Requests, q => Assert.Equal(TransactionOutcome.RolledBack, q.Outcome));
        }

        [Fact]
        public void AddWithoutPurchasesOrTermsWritesOnlyTheNotice()
        {
            DeclareAdd();

            var notice = new PayNoticeInfo { ContractCode = "C1" };
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                // A null purchase list and an empty term list both skip their updates, leaving the
                // insert as the only request.
                new PayNotice().Add(notice, null, new List<string>());
                uow.Complete();
            }

            Assert.Equal(55, notice.Id);
            Assert.Equal("ProcPayInfoInsert", Server.Requests.Single().Text);
        }

        [Fact]
        public void ReadsAndSettlesNotices()
        {
            // The four reads differ only in the flag and in the supplier or contract filter, and
            // each gets the same two rows.
            Server.Query("where p.Flag=1 and p.SupplierID=7", Notices());
            Server.Query("where p.Flag=1 and ContractCode =@ContractCode", Notices());
            Server.Query("where Flag=3 and p.SupplierID=7", Notices());
            Server.Query("where Flag =0 and p.SupplierID=7", Notices());
            Server.Query("update payinfo set PrintCount=PrintCount+1,PrintLastTime=getdate() where PayInfoSerialNo in (@Id0,@Id1)", Answer.Affected(2));
            Server.Query("Contract_Purchase where PayInfoSerialNo=5 order by StoreTime", Rows("PurchaseCode,Amount", Data.Row("J1", 3)));
            Server.Query("update Contract_Purchase set Flag=2 where flag = 3 AND PayInfoSerialNo = 5;", Answer.Affected(3));
            Server.Query("update Contract_Purchase set Flag=1,PayInfoSerialNo = NULL where flag = 3 AND PayInfoSerialNo = 5;", Answer.Affected(3));
            Server.Query("update PayInfo set flag=2, InvoiceApproveBy = @Oper,InvoiceApproveTime = getdate() where flag = 3 and PayInfoSerialNo = 5", Answer.Affected(1));
            Server.Query("SET sb.balance = sb.balance + v.RealMoney", Answer.Affected(0));
            Server.Procedure("ProcContractFinishByPayInfo", "", Answer.Affected(1));

            var dal = new PayNotice();
            var notices = dal.GetApprovedPayInfoBySupplier(7);
            Assert.Equal(2, notices.Count);
            Assert.Equal(3m, notices[0].AssureMoneySum);
            Assert.Equal(Printed.AddDays(2), notices[0].ConfirmTime);
            Assert.Equal("z1", notices[0].InvoiceConfirmBy);
            Assert.Equal(8m, notices[0].PrePaySum);
            Assert.Equal(7, notices[0].SupplierID);
            Assert.Equal("z3", notices[0].SupplierName);
            // The second row's nulls come back as defaults: a default DateTime, a null string and
            // supplier 0.
            Assert.Equal(default(DateTime), notices[1].ConfirmTime);
            Assert.Null(notices[1].InvoiceConfirmBy);
            Assert.Equal(0, notices[1].SupplierID);
            Assert.Equal(5, dal.GetApprovedPayInfoByContract("C1")[0].Id);
            Assert.Equal(2, dal.GetConfirmInvoicePayInfoBySupplier(7).Count);
            Assert.Equal(100m, dal.GetConfirmedPayInfoBySupplier(7)[0].TotalSum);
            dal.PrintAgain(new List<string> { "5", "6" });
            Assert.Equal("J1", dal.GetPurchaseDetail(5).Rows[0]["PurchaseCode"]);
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                dal.SettleBalanceApprove(5, "z2");
                dal.SettleBalanceDefault(5);
                uow.Complete();
            }
            // The approve statement's answer affects one row and gives true; the default call
            // gives false.
            Assert.True(dal.SettleInvoiceApprove(5, "z2"));
            Assert.False(dal.SettleInvoiceDefault(5));
            dal.ChargeContractFinish(5);

            var r = Server.Requests;
            // Request 1 is the by-contract read. It binds @ContractCode, while the fragments above
            // show the supplier id written into the text.
            Assert.StartsWith("SELECT  p.PayInfoSerialNo,InTaxRate", r[1].Text);
            Assert.Equal("C1", r[1]["@ContractCode"]);
            // Request 4 is PrintAgain, whose ids become @Id0 and @Id1 in list order.
            Assert.Equal("6", r[4]["@Id1"]);
            Assert.Equal("z2", r.Single(q => q.Text.Contains("Flag=2")).Parameters.Single().Value);
            Assert.Equal("z2", r.Single(q => q.Text.Contains("InvoiceApproveBy"))["@Oper"]);
            Assert.Equal(5, r.Last()["@PayInfoSerialNo"]);
            // Both settle calls ran inside one unit of work, so their statements must share one
            // transaction id and commit together.
            var settle = r.Where(q => q.Text.Contains("UPDATE p set p.PayState")).ToList();
            Assert.Equal(2, settle.Count);
            Assert.Equal(settle[0].TransactionId, settle[1].TransactionId);
            Assert.All(settle, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
        }

        [Fact]
        public void InvoiceNoticesFilterBySupplierAndStatusWhenGiven()
        {
            // One row with both appended columns, the verify time and the verifier.
            Server.Query("sci.CodeDesc StatusName,p.SupplierId,p.payVerifyTime,p.payVerifyBy", Rows(NoticeColumns + ",payVerifyTime,payVerifyBy",
                Data.Row(5, 0.17m, 100m, 3m, 14.53m, 50m, 42.74m, Printed, Printed, 2, "z5", "c", "z2", null, null, null, 8m, 7, "z3", "z4", Printed.AddDays(9), "核")));

            var dal = new PayNotice();
            // A supplier of 0 and a null or empty status each drop their filter; with neither
            // filter, the where clause falls back to "1 = 1".
            var notice = dal.GetInvoicePayInfoBySupplierAndStatus(0, null).Single();
            dal.GetInvoicePayInfoBySupplierAndStatus(0, "2");
            dal.GetInvoicePayInfoBySupplierAndStatus(7, "");
            dal.GetInvoicePayInfoBySupplierAndStatus(7, "2");

            Assert.Equal(Printed.AddDays(9), notice.PayVerifyTime);
            Assert.Equal("核", notice.PayVerifyBy);
            var r = Server.Requests;
            // Traced: (0, null) gives "1 = 1", (0, "2") binds @Flag, (7, "") writes the supplier
            // id into the text, and (7, "2") joins both with and.
            Assert.Contains(" where 1 = 1  GROUP BY", r[0].Text);
            Assert.Contains(" where Flag=@Flag  GROUP BY", r[1].Text);
            Assert.Equal("2", r[1]["@Flag"]);
            Assert.Contains(" where p.SupplierID=7  GROUP BY", r[2].Text);
            Assert.Contains(" where Flag=@Flag and p.SupplierID=7  GROUP BY", r[3].Text);
        }
    }
}
