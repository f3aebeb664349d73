/*
 * Exercises RedCrash end to end: reading invoice details for a purchase code and for a return
 * code, inserting and deleting red-crash rows, and generating a code through a numbering
 * procedure. It also covers recording master and detail changes, the approval procedure and
 * several read queries. The second test checks that approval rolls back its transaction and
 * returns 0 in two cases: when the procedure reports zero and when it fails.
 */
using System;
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.Supplier;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.Supplier
{
    public class RedCrashTests : StandInTest
    {
        public RedCrashTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void RecordsAndQueriesARedCrash()
        {
            // The purchase lookup answers with two result sets, supplier header then product
            // lines, which arrive as Tables[0] and Tables[1] of the returned DataSet.
            Server.Query("FROM Purchase p, Supplier s WHERE p.SupplierID = s.SupplierID AND p.PurchaseCode = @code;",
                Answer.Rows(Data.Table("SupplierID,SupplierName", Data.Row(7, "z3")), Data.Table("ProductCode,Useable", Data.Row("P1", 3))));
            // GetInvoiceInfo("FC200") is expected to reach this backtrack query, whose second
            // table carries a Broken count instead of Useable.
            Server.Query("FROM Backtrack b, Supplier s", Answer.Rows(Data.Table("SupplierID,SupplierName,RedCrashCode", Data.Row(8, "z1", "")), Data.Table("ProductCode,Broken", Data.Row("P2", 1))));
            Server.Query("insert into RedCrash(RedCrashCode, InvoiceCode) values (@redCrashCode, @invoiceCode); insert into RedCrashDetail(RedCrashCode, ProductCode) values (@redCrashCode, @productCode)",
                Answer.Affected(2));
            Server.Query("SELECT rc.RedCrashCode FROM RedCrash rc WHERE rc.InvoiceCode = @invoiceCode", Rows("RedCrashCode", Data.Row("HC1")));
            Server.Query("delete from RedCrash where RedCrashCode = @redCrashCode; delete from RedCrashDetail", Answer.Affected(2));
            // The numbering procedure returns the new code only through its @code output
            // parameter, and MakeRedCrashCode returns that value.
            Server.Procedure("ProcNoGenerateGet2", "@NoType varchar(10), @HouseCode varchar(20), @length int, @code varchar(20) output", new Answer { Outputs = { ["@code"] = "HC0001" } });
            Server.Procedure("ProcRecordRedCrashMaster", "@RedCrashCode varchar(20), @InvoiceCode varchar(20), @ModifyType varchar(10), @Oper nvarchar(20), @Result int output",
                new Answer { Outputs = { ["@Result"] = 1 } });
            Server.Query("insert into purchase_Syn(purchaseCodeKu,purchaseCodeKe,status,OperationStatus)", Answer.Affected(1));
            Server.Procedure("ProcRedCrashDirection", "", new Answer { Outputs = { ["@result"] = 1 } });
            Server.Procedure("ProcGetRedCrashInfo", "@Condition nvarchar(1000)", Rows("RedCrashCode", Data.Row("HC1")));
            Server.Procedure("ProcRecordRedCrashDetail",
                "@RedCrashCode varchar(20), @ProductCode varchar(20), @ProductName nvarchar(100), @BeforeModifyPrice decimal(18,2), @BeforeModifyAmount int, @BeforeModifyBrokenAmount int, @AfterModifyPrice decimal(18,2), @AfterModifyAmount int, @AfterModifyBrokenAmount int, @ModifyType varchar(10), @UserName nvarchar(20)",
                Answer.Affected(1));
            Server.Query("SELECT rc.ExamingStatus FROM RedCrash rc", Rows("ExamingStatus", Data.Row(1)));
            Server.Query("SELECT * FROM RedCrash rc WHERE rc.InvoiceCode = @invoiceCode;", Answer.Rows(Data.Table("RedCrashCode", Data.Row("HC1")), Data.Table("ID", Data.Row(4))));
            Server.Query("'redCrashPrice' redCrashPrice FROM RedCrash rc, [Contract] c", Rows("ContractCode", Data.Row("C1")));

            var dal = new RedCrash();
            // The code is passed in lower case, yet r[0] later holds "J100", so GetInvoiceInfo
            // sends the code upper-cased.
            var purchase = dal.GetInvoiceInfo("j100");
            Assert.Equal("z3", purchase.Tables[0].Rows[0]["SupplierName"]);
            Assert.Equal(3, purchase.Tables[1].Rows[0]["Useable"]);
            Assert.Equal(1, dal.GetInvoiceInfo("FC200").Tables[1].Rows[0]["Broken"]);
            dal.InsertRedCrash("HC1", "J100", "P1");
            Assert.Equal("HC1", dal.GetRedCrashCode("J100").First());
            dal.DelRedCrash("HC1");
            // The request records @HouseCode as "J100" and @length as 4, so "J1000001" reaches the
            // procedure shortened to its first four characters.
            Assert.Equal("HC0001", dal.MakeRedCrashCode("HC", "J1000001"));
            Assert.Equal(1, dal.RecordRedCrashMaster("HC1", "J100", "1", "z2"));
            dal.AddPurchaseSyn("HC1");
            // ExamingAndApprove runs ProcRedCrashDirection in a transaction and passes the key as
            // @Privilege. It returns the scripted @result of 1, and the checks below show the
            // transaction committed.
            Assert.Equal(1, dal.ExamingAndApprove("HC1", "key", "z2"));
            Assert.Equal("HC1", dal.GetRedCrashInfo(" and 1=1").First());
            dal.RecordRedCrashDetail("HC1", "P1", "z4", 10m, 5, 1, 9m, 4, 2, "1", "z2");
            Assert.Equal(1, dal.GetRedCrashExamingStatus("HC1").First());
            // GetInvoiceInfoAfterSure reads two result sets, and the first row of the second one
            // holds ID 4.
            Assert.Equal(4, dal.GetInvoiceInfoAfterSure("J100").Tables[1].First());
            Assert.Equal("C1", dal.GetPrintInfo("J100").First());

            // Requests are recorded in call order, so r[0] is the first GetInvoiceInfo call.
            var r = Server.Requests;
            Assert.Equal("J100", r[0]["@code"]);
            var insert = r.Single(q => q.Text.StartsWith("insert into RedCrash("));
            Assert.Equal("HC1", insert["@redCrashCode"]);
            Assert.Equal("J100", insert["@invoiceCode"]);
            Assert.Equal("P1", insert["@productCode"]);
            // Single both finds the request and asserts that the procedure ran exactly once.
            var no = r.Single(q => q.Text == "ProcNoGenerateGet2");
            Assert.Equal("J100", no["@HouseCode"]);
            Assert.Equal(4, no["@length"]);
            Assert.Equal("z2", r.Single(q => q.Text == "ProcRecordRedCrashMaster")["@Oper"]);
            Assert.Equal("HC1", r.Single(q => q.Text.Contains("purchase_Syn"))["@redCrashCode"]);
            var direction = r.Single(q => q.Text == "ProcRedCrashDirection");
            Assert.Equal("key", direction["@Privilege"]);
            Assert.Equal(TransactionOutcome.Committed, direction.Outcome);
            var detail = r.Single(q => q.Text == "ProcRecordRedCrashDetail");
            Assert.Equal(9m, detail["@AfterModifyPrice"]);
            Assert.Equal(2, detail["@AfterModifyBrokenAmount"]);
            Assert.Equal("z2", detail["@UserName"]);
        }

        [Fact]
        public void ApprovalRollsBackOnAZeroResultOrAnError()
        {
            // The answer depends on the call: HC1 gets a zero @result, and any other code makes
            // the procedure fail with error 50000.
            Server.Procedure("ProcRedCrashDirection", "",
                call => (string)call["@RedCrashCode"] == "HC1" ? new Answer { Outputs = { ["@result"] = 0 } } : Answer.Fail(50000, "failed"));

            var dal = new RedCrash();
            // A zero result is returned as 0 and its transaction is rolled back, not committed.
            Assert.Equal(0, dal.ExamingAndApprove("HC1", "key", "z3"));
            // The failure does not escape as an exception: ExamingAndApprove rolls back and
            // returns 0.
            Assert.Equal(0, dal.ExamingAndApprove("HC2", "key", "z3"));

            Assert.Equal(2, Server.Requests.Count);
            Assert.All(Server.Requests, q => Assert.Equal(TransactionOutcome.RolledBack, q.Outcome));
        }
    }
}
