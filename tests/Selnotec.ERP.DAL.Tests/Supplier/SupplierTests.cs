/*
 * Tests the Supplier data access class. It is aliased SupplierDal because inside this namespace
 * the name Supplier resolves to the namespace. The first test covers the existence check, adding
 * and editing through procedures, and the list queries used for filters and combo boxes. It also
 * covers supplier-product insertion, manager assignment and month-settlement reads. The second
 * test checks when the entrust reports add their filters, and the third checks which procedure
 * each joint or agent report calls and with what values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;
using SupplierDal = Selnotec.ERP.DAL.Supplier.Supplier;

namespace Selnotec.ERP.DAL.Tests.Supplier
{
    public class SupplierTests : StandInTest
    {
        public SupplierTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// Parameter declarations shared by the insert and update procedures, appended after the
        /// fields that differ between them.
        /// </summary>
        private const string Address = "@Province nvarchar(20), @City nvarchar(20), @Address nvarchar(200), @Postalcode varchar(10), @Bank nvarchar(50), @BankAccount varchar(50), @BankCard varchar(50), @TaxRate decimal(18,2), @SupplierCode varchar(20), @Email varchar(50), @Mobile varchar(20), @ReturnAddress nvarchar(200), @SettlementType int";

        [Fact]
        public void MaintainsAndListsSuppliers()
        {
            // A count of 1 makes Exists return true.
            Server.Query("select count(*) from Supplier where SupplierName=@SupplierName", Answer.Scalar(1));
            Server.Procedure("ProcSupplierInsert3", "@SupplierName nvarchar(60), @SupplierType tinyint, @Linkman nvarchar(20), @Phone varchar(20), " + Address, Answer.Affected(1));
            Server.Procedure("ProcSupplierUpdate3", "@SupplierID int, @SupplierType tinyint, @SupplierName nvarchar(60), @Linkman nvarchar(20), @Phone varchar(20), " + Address, Answer.Affected(1));
            Server.Query("select * from Supplier where SupplierId=7", Data.One("SupplierName", "z5"));
            Server.Query("FROM Supplier WHERE SupplierType=2 AND status=0", Data.One("SupplierCode", "S7"));
            Server.Query("select SupplierID,SupplierName from Supplier where status=0 and SupplierType=2", Data.One("SupplierID", 7));
            Server.Query("select SupplierID,SupplierName,SupplierType from Supplier where status=0", Data.One("SupplierID", 8));
            Server.Query("select SupplierID,SupplierName,SupplierType from Supplier where status=0 and SupplierName not like '%凡库%'", Data.One("SupplierID", 9));
            Server.Query("where s.SupplierId=es.SupplierId and EmployeeNo=@EmployeeNo and status=0", Data.One("SupplierID", 10));
            Server.Query("where s.SupplierId=es.SupplierId and EmployeeNo=@EmployeeNo and status=0 and SupplierType=2", Data.One("SupplierID", 11));
            Server.Query("Select SupplierID,SupplierName from Supplier Where status=0 and IsFinishClothes=1", Data.One("SupplierID", 12));
            // The answer depends on the product code: P1 succeeds, and any other code fails with
            // SQL Server error 2627, a primary key violation.
            Server.Procedure("ProcSupplierProductInsert", "@SupplierID int, @ProductCode nvarchar(20), @UnitPrice decimal(18,2), @TaxRate int",
                call => (string)call["@ProductCode"] == "P1" ? Answer.Affected(1) : Answer.Fail(2627, "Violation of PRIMARY KEY constraint"));
            Server.Procedure("ProcGetSupplierByProductCode", "@ProductCode varchar(20)", Data.One("SupplierID", 13));
            Server.Query("delete from EmployeeSupplier where supplierId=7;", Answer.Affected(3));
            Server.Query("select EmployeeNo from EmployeeSupplier where supplierId=7", Rows("EmployeeNo", Data.Row("E1"), Data.Row("E2")));
            Server.Query("select * from SupplierMonthSettlement;", Data.One("SupplierID", 14));
            Server.Query("select * from SupplierMonthSettlementDetail where Date = @Date", Data.One("SupplierID", 15));

            var dal = new SupplierDal();
            Assert.True(dal.Exists("z5"));
            // The supplier type 2 reaches the procedure as a byte, matching its tinyint parameter,
            // while SettlementType stays an int.
            dal.Add("z5", 2, "z3", "010", "z1", "z1", "z6", "100000", "z8", "z4", "z2", 0.17m, "S7", "a@b", "139", "z7", 1);
            dal.Edit(7, 2, "z5", "z3", "010", "z1", "z1", "z6", "100000", "z8", "z4", "z2", 0.17m, "S7", "a@b", "139", "z7", 2);
            // View returns an open reader that the caller must dispose, which the using block
            // does.
            using (var reader = dal.View(7))
            {
                Assert.True(reader.Read());
                Assert.Equal("z5", reader["SupplierName"]);
            }
            Assert.Equal("S7", dal.ListBySupplierType(2).First());
            Assert.Equal(7, dal.ListForComboBox(2).First());
            Assert.Equal(8, dal.ListAllForComboBox().First());
            Assert.Equal(9, dal.ListAllForComboBoxObtaTro().First());
            Assert.Equal(10, dal.ListByManager("E1").First());
            Assert.Equal(11, dal.ListByManager("E1", 2).First());
            Assert.Equal(12, dal.ListForFinishClothes().First());
            // The key violation for P2 surfaces as false, not as an exception.
            Assert.True(dal.SupplierProductInsert(7, "P1"));
            Assert.False(dal.SupplierProductInsert(7, "P2"));
            Assert.Equal(13, dal.ListByProductCode("P1").First());
            // SaveManagers deletes the supplier's existing rows and inserts one row per employee
            // number in the same command. Each number is bound as @no0, @no1 and so on, and the
            // supplier id is written into the text.
            dal.SaveManagers(7, new List<string> { "E1", "E2" });
            Assert.Equal(new[] { "E1", "E2" }, dal.GetManagers(7));
            Assert.Equal(14, dal.SupplierMonthSettlement().First());
            Assert.Equal(15, dal.SupplierMonthSettlementDetail("2012-06").First());

            // Requests are recorded in call order, so r[0] is the Exists count and r.Last() is the
            // month-settlement detail query.
            var r = Server.Requests;
            Assert.Equal("z5", r[0]["@SupplierName"]);
            var add = r.Single(q => q.Text == "ProcSupplierInsert3");
            Assert.Equal((byte)2, add["@SupplierType"]);
            Assert.Equal("z7", add["@ReturnAddress"]);
            Assert.Equal(1, add["@SettlementType"]);
            var edit = r.Single(q => q.Text == "ProcSupplierUpdate3");
            Assert.Equal(7, edit["@SupplierID"]);
            Assert.Equal("z5", edit["@SupplierName"]);
            Assert.Equal(2, edit["@SettlementType"]);
            // Only the two-argument ListByManager adds the SupplierType filter, which tells its
            // request apart from the one-argument call.
            Assert.Equal("E1", r.Single(q => q.Text.Contains("SupplierType=2") && q.Text.Contains("EmployeeNo"))["@EmployeeNo"]);
            var save = r.Single(q => q.Text.StartsWith("delete from EmployeeSupplier"));
            Assert.Contains("insert into EmployeeSupplier values(@no0,7);insert into EmployeeSupplier values(@no1,7);", save.Text);
            Assert.Equal("E2", save["@no1"]);
            Assert.Equal("2012-06", r.Last()["@Date"]);
        }

        [Fact]
        public void EntrustReportsAddOptionalFilters()
        {
            // The scripted answers ignore the filters; the test inspects only the generated text
            // and parameters.
            Server.Query("as outSourceFee", Data.One("Quantity", 5));
            Server.Query("as DOutSourceFee", Data.One("DQuantity", 6));

            var dal = new SupplierDal();
            var begin = new DateTime(2012, 1, 1);
            var end = new DateTime(2012, 1, 31, 23, 59, 59);
            // Supplier "7" and operation "OP1" add both filters, and the supplier string is bound
            // as the int 7.
            Assert.Equal(5, dal.QueryEntrustProcessSum(begin, end, "7", "OP1").First());
            // Supplier "0" and an empty operation code leave both filters out.
            dal.QueryEntrustProcessSum(begin, end, "0", "");
            Assert.Equal(6, dal.QueryEntrustProcessDetail(begin, end, "7", "OP1").First());
            // A null operation code is treated like an empty one.
            dal.QueryEntrustProcessDetail(begin, end, "0", null);

            var r = Server.Requests;
            Assert.Contains("and o.SupplierId = @SupplierId  and d.OperationCode = @OperationCode", r[0].Text);
            // The end date is sent as text in year-month-day hours:minutes:seconds form, here
            // 2012-01-31 23:59:59.
            Assert.Equal("2012-01-31 23:59:59", r[0]["@enddate"]);
            Assert.Equal(7, r[0]["@SupplierID"]);
            Assert.Equal("OP1", r[0]["@OperationCode"]);
            Assert.DoesNotContain("o.SupplierId =", r[1].Text);
            Assert.DoesNotContain("d.OperationCode =", r[1].Text);
            // The detail report spells the column and parameter SupplierID, unlike the sum
            // report's SupplierId.
            Assert.Contains("and o.SupplierID = @SupplierID  and d.OperationCode = @OperationCode", r[2].Text);
            Assert.DoesNotContain("o.SupplierID =", r[3].Text);
            Assert.DoesNotContain("d.OperationCode =", r[3].Text);
        }

        [Fact]
        public void JointAndAgentReportsPickTheirProcedure()
        {
            // Each procedure answers with a distinct N from 1 to 9, so the ordered results show
            // which procedure each call reached.
            Server.Procedure("ProcSupplierJointReportDetail", "@BeginDate varchar(30), @EndDate varchar(30), @SupplierID int", Data.One("N", 1));
            Server.Procedure("ProcSupplierJointReportSum", "@BeginDate varchar(30), @EndDate varchar(30)", Data.One("N", 2));
            Server.Procedure("ProcSupplierJointReportSumEx", "@BeginDate varchar(30), @EndDate varchar(30), @EmployeeNo varchar(20)", Data.One("N", 3));
            Server.Procedure("ProcJointStatementPrimaryStatX", "@begindate varchar(50), @enddate varchar(50), @supplierid varchar(50)", Data.One("N", 4));
            Server.Procedure("ProcJointStatementDetailStatX2", "@begindate varchar(50), @enddate varchar(50), @supplierid varchar(50), @contractCode varchar(50)", Data.One("N", 5));
            Server.Procedure("ProcJointStatementDetailStatX", "", Data.One("N", 6));
            Server.Procedure("ProcSupplierAgentReport", "@EndDate varchar(30)", Data.One("N", 7));
            Server.Procedure("ProcSupplierAgentReportEx", "@EndDate varchar(30), @EmployeeNo varchar(20)", Data.One("N", 8));
            Server.Procedure("ProcSupplierAgentReportDetails", "@EndDate varchar(30), @EmployeeNo int", Data.One("N", 9));

            var dal = new SupplierDal();
            var begin = new DateTime(2012, 1, 1);
            var end = new DateTime(2012, 2, 1);
            // An empty employee number makes the joint sum and agent report call the plain
            // procedures, while "E1" switches them to the Ex procedures that take @EmployeeNo.
            var results = new[]
            {
                dal.QuerySupplierJointReportDetail(begin, end, 7),
                dal.QuerySupplierJointReportSum(begin, end, ""),
                dal.QuerySupplierJointReportSum(begin, end, "E1"),
                dal.QuerySupplierJointReportSum2(begin, end, "7"),
                dal.QuerySupplierJointReportSum2Detail(begin, end, "7", "C1"),
                dal.QuerySupplierJointReportSum3Detail(begin, end, "7", "C1"),
                dal.QuerySupplierAgentReport(end, ""),
                dal.QuerySupplierAgentReport(end, "E1"),
                dal.QuerySupplierAgentReportDetails(end, 5)
            };

            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, results.Select(d => (int)d.First()));
            var r = Server.Requests;
            Assert.Equal(7, r.Single(q => q.Text == "ProcSupplierJointReportDetail")["@SupplierID"]);
            Assert.Equal("E1", r.Single(q => q.Text == "ProcSupplierJointReportSumEx")["@EmployeeNo"]);
            // Dates for the joint statement procedures go as text, so the begin date arrives as
            // 2012-01-01 00:00:00.
            Assert.Equal("2012-01-01 00:00:00", r.Single(q => q.Text == "ProcJointStatementPrimaryStatX")["@begindate"]);
            Assert.Equal("C1", r.Single(q => q.Text == "ProcJointStatementDetailStatX2")["@contractCode"]);
            // ProcJointStatementDetailStatX is declared here without a parameter list, yet
            // QuerySupplierJointReportSum3Detail still sends it the contract code.
            Assert.All(r.Where(q => q.Text == "ProcJointStatementDetailStatX"), q => Assert.Equal("C1", q["@contractCode"]));
            Assert.Equal("E1", r.Single(q => q.Text == "ProcSupplierAgentReportEx")["@EmployeeNo"]);
            // The agent details report binds its integer argument 5 as @EmployeeNo.
            Assert.Equal(5, r.Single(q => q.Text == "ProcSupplierAgentReportDetails")["@EmployeeNo"]);
        }
    }
}
