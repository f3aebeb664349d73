/*
 * Drives the LoanForm data-access class through its form lifecycle, its list queries and its
 * voucher reports. Each test registers procedure signatures or SQL text fragments with canned
 * answers, then calls the DAL. It then checks Server.Requests in call order for parameter values,
 * returned outputs and exact SQL text. The checks include which filter clauses appear for given or
 * null criteria and whether amount columns are left out when the caller asks to hide them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class LoanFormTests : StandInTest
    {
        public LoanFormTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void LoanAndReturnFormsAreAddedPassedShippedCancelledEditedAndViewed()
        {
            // The @FormCode output is the form number that AddOut returns (LF001), and AddIn gets
            // LF002 the same way.
            Server.Procedure("ProcLoanFormInsertEx", "@FormType int, @HouseCode nvarchar(10), @Borrower nvarchar(20), @Remark nvarchar(200), @Maker nvarchar(20), @Addressee nvarchar(20), @AddresseePhone nvarchar(20), @Address nvarchar(200), @PostalCode nvarchar(10), @DeptNo nvarchar(10), @PurposeNo nvarchar(10), @FormCode nvarchar(20) output",
                call => new Answer { Outputs = { ["@FormCode"] = "LF001" } });
            Server.Procedure("ProcLoanFormInsertReturn", "@HouseCode nvarchar(10), @Borrower nvarchar(20), @Remark nvarchar(200), @Maker nvarchar(20), @HouseAdmin nvarchar(20), @RelFormCode nvarchar(20), @FormCode nvarchar(20) output",
                call => new Answer { Outputs = { ["@FormCode"] = "LF002" } });
            Server.Procedure("ProcLoanFormPass", "@FormCode nvarchar(20), @Cashier nvarchar(20)", call => Answer.Affected(1));
            // OutStock returns the @ErrorSKU output, P09, through its out parameter.
            Server.Procedure("ProcLoanFormOutEx", "@FormCode nvarchar(20), @HouseAdmin nvarchar(20), @ErrorSKU nvarchar(200) output", call => new Answer { Outputs = { ["@ErrorSKU"] = "P09" } });
            Server.Procedure("ProcLoanFormCancel", "@FormCode nvarchar(20), @Oper nvarchar(20)", call => Answer.Affected(1));
            Server.Query("update LoanForm set Borrower=", call => Answer.Affected(1));
            // View returns an open SqlDataReader, and the using block disposes it after the value
            // at ordinal 1 is read.
            Server.Query("select * from LoanForm where FormCode=@FormCode", call => Answer.Rows(Data.Table("FormCode,Borrower", Data.Row("LF001", "张三"))));

            LoanForm dal = new LoanForm();
            string loan = dal.AddOut(1, "0101", "张三", "样品", "maker", "李四", "138", "北京", "100000", "D01", "U01");
            string back = dal.AddIn("0101", "张三", "归还", "maker", "keeper", "LF001");
            dal.CashierCheck("LF001", "cashier");
            string errorSku;
            dal.OutStock("LF001", "keeper", out errorSku);
            dal.Cancel("LF002", "oper");
            // The apostrophe checks quoting: Modfiy writes values into the SQL text, so the quote
            // must come out doubled.
            dal.Modfiy("王'五", "李四", "138", "上海", "200000", "LF001", "改");
            string borrower;
            using (SqlDataReader reader = dal.View("LF001"))
            {
                Assert.True(reader.Read());
                borrower = reader.GetString(1);
            }

            // Call order: 0 AddOut, 1 AddIn, 2 CashierCheck, 3 OutStock, 4 Cancel, 5 Modfiy, 6
            // View.
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new[] { "LF001", "LF002", "P09", "张三" }, new[] { loan, back, errorSku, borrower });
            // Take(11) stops before the @FormCode output, and Take(6) below does the same for the
            // return form.
            Assert.Equal(new object[] { 1, "0101", "张三", "样品", "maker", "李四", "138", "北京", "100000", "D01", "U01" }, requests[0].Parameters.Take(11).Select(p => p.Value));
            Assert.Equal(new object[] { "0101", "张三", "归还", "maker", "keeper", "LF001" }, requests[1].Parameters.Take(6).Select(p => p.Value));
            Assert.Equal(new object[] { "LF001", "cashier" }, new[] { requests[2]["@FormCode"], requests[2]["@Cashier"] });
            Assert.Equal(new object[] { "LF001", "keeper" }, new[] { requests[3]["@FormCode"], requests[3]["@HouseAdmin"] });
            Assert.Equal(new object[] { "LF002", "oper" }, new[] { requests[4]["@FormCode"], requests[4]["@Oper"] });
            // Every value is a quoted literal in the text, and none is sent as a parameter.
            Assert.Equal("update LoanForm set Borrower='王''五',Addressee='李四',AddresseePhone='138',Address='上海',PostalCode='200000',Remark='改' where FormCode='LF001'", requests[5].Text);
            Assert.Equal("LF001", requests[6]["@FormCode"]);
        }

        [Fact]
        public void TheFormListsAndDetailListsSendTheirFiltersAndHandBackTheRows()
        {
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 31);
            DataTable forms = Data.Table("FormCode", Data.Row("LF001"));
            // GetToPass and the parameterless GetPassed differ only in status=0 versus Status=1,
            // and both limit results to warehouses of HouseType 1 through the subquery.
            Server.Query("and status=0 and LoanForm.HouseCode in ( select HouseCode from Storehouse where HouseType=1 )", call => Answer.Rows(forms));
            Server.Query("and Status=1 and LoanForm.HouseCode in ( select HouseCode from Storehouse where HouseType=1 )", call => Answer.Rows(forms));
            // Given a house code, GetPassed filters on @HouseCode in place of the warehouse-type
            // subquery.
            Server.Query("and Status=1 and LoanForm.HouseCode =@HouseCode", call => Answer.Rows(forms));
            // GetSampleLoanDal is matched by its status-code type, and its house code is sent as
            // @HouseCode, as request 3 confirms.
            Server.Query("s.CodeType='样品领用商品用途'", call => Answer.Rows(forms));
            // GetUnbackDetailWithPos returns a DataTable, and RealAmount is computed as Amount
            // minus ReturnAmount.
            Server.Query("d.Amount-d.ReturnAmount as RealAmount", call => Answer.Rows(Data.Table("ProductCode,RealAmount", Data.Row("P01", 2))));
            Server.Procedure("ProcLoanFormSelectOut", "@HouseCode nvarchar(10), @BeginTime datetime, @EndTime datetime, @CheckTime bit, @Borrower nvarchar(20)", call => Answer.Rows(forms));
            Server.Procedure("ProcLoanFormUnback", "@HouseCode nvarchar(10), @BeginTime datetime, @EndTime datetime, @Borrower nvarchar(20)", call => Answer.Rows(forms));
            Server.Procedure("ProcLoanDetailSelectByFormCodeEx", "@FormCode nvarchar(20)", call => Answer.Rows(forms));
            Server.Procedure("ProcLoanAmountByHouseCode", "@Condition nvarchar(2000), @HouseCode nvarchar(10)", call => Answer.Rows(forms));

            LoanForm dal = new LoanForm();
            // Requests follow this array: 0 GetToPass, 1 and 2 GetPassed, 3 GetSampleLoanDal, 4
            // GetOutStock, 5 GetUnback, 6 GetDetailWithPos, 7 GetLoanInfo, then 8
            // GetUnbackDetailWithPos.
            DataSet[] lists =
            {
                dal.GetToPass(), dal.GetPassed(), dal.GetPassed("0101"), dal.GetSampleLoanDal("0902"), dal.GetOutStock("0101", begin, end, true, "张三"),
                dal.GetUnback("0101", begin, end, "张三"), dal.GetDetailWithPos("LF001"), dal.GetLoanInfo("WHERE Amount>0", "0101"),
            };
            DataTable unback = dal.GetUnbackDetailWithPos("LF001");

            Request[] requests = Server.Requests.ToArray();
            Assert.All(lists, ds => Assert.Equal("LF001", ds.Tables[0].Rows[0]["FormCode"]));
            Assert.Equal(2, unback.Rows[0]["RealAmount"]);
            // The double space is part of the expected text, and FormType is limited to values
            // below 2.
            Assert.Contains("FormType<2  and status=0", requests[0].Text);
            Assert.Equal(new object[] { "0101", "0902" }, new[] { requests[2]["@HouseCode"], requests[3]["@HouseCode"] });
            Assert.Equal(new object[] { "0101", begin, end, true, "张三" }, requests[4].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "0101", begin, end, "张三" }, requests[5].Parameters.Select(p => p.Value));
            // GetLoanInfo passes its condition string as the @Condition parameter instead of
            // putting it into the text.
            Assert.Equal(new object[] { "LF001", "WHERE Amount>0", "0101", "LF001" }, new[] { requests[6]["@FormCode"], requests[7]["@Condition"], requests[7]["@HouseCode"], requests[8]["@FormCode"] });
        }

        [Fact]
        public void TheVoucherReportsFilterByEachGivenCriterionAndHideTheAmountsWhenAsked()
        {
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 31);
            // Each fragment matches one report: GetVoucher, GetDetailByVoucher,
            // GetVoucherWithDetail and GetDetailSum, in that order.
            Server.Query("e.EmployeeName 审批人", call => Data.One("单据编号", "LF001"));
            Server.Query("isnull(sm,0) 成本小计,QualityPos 货位号", call => Answer.Rows(Data.Table("商品编码,成本小计", Data.Row("P01", 12.5m))));
            Server.Query("AuditTime 出库时间", call => Answer.Rows(Data.Table("单据编号,成本小计", Data.Row("LF001", 12.5m))));
            Server.Query("sum(broken) 残品数量", call => Answer.Rows(Data.Table("商品编码,数量", Data.Row("P01", 10))));

            LoanForm dal = new LoanForm();
            // Form type 1 selects FormType<>2 and type 2 selects FormType=2. Each non-null house,
            // borrower and product adds a clause and a parameter, while null criteria add neither.
            Assert.Equal("LF001", dal.GetVoucher(1, "0101", begin, end, "张三", "P01", true).Rows[0]["单据编号"]);
            dal.GetVoucher(2, null, begin, end, null, null, false);
            DataTable detail = dal.GetDetailByVoucher("LF001", true), hiddenDetail = dal.GetDetailByVoucher("LF001", false);
            DataTable withForm = dal.GetVoucherWithDetail(2, "0101", begin, end, "张三", "P01", false);
            dal.GetVoucherWithDetail(1, null, begin, end, null, null, true);
            DataTable sum = dal.GetDetailSum(1, "0101", begin, end, "张三", "P01");
            dal.GetDetailSum(2, null, begin, end, null, null);

            Request[] requests = Server.Requests.ToArray();
            // Every report shares this period clause: auditTime strictly between the two bounds,
            // written with milliseconds.
            string period = "and  auditTime>'2026-12-01T00:00:00.000'  and  auditTime<'2026-12-31T00:00:00.000' ";
            // With the show flag true the report selects Price as 金额, while request 1, with the
            // flag false, has no 金额 at all.
            Assert.Contains("f.PassTime 审批时间,Price 金额", requests[0].Text);
            // The product is matched through a LoanDetail subquery, so a form qualifies if any of
            // its lines has that product.
            Assert.EndsWith("WHERE f.Status=2 and FormType<>2 " + period + " and  f.HouseCode=@HouseCode and Borrower=@Borrower and  FormCode in (select FormCode from LoanDetail where ProductCode=@ProductCode) order by AuditTime", requests[0].Text);
            Assert.Equal(new object[] { "0101", "张三", "P01" }, requests[0].Parameters.Select(p => p.Value));
            Assert.DoesNotContain("金额", requests[1].Text);
            Assert.EndsWith("FormType=2 " + period + " order by AuditTime", requests[1].Text);
            Assert.Empty(requests[1].Parameters);
            Assert.Equal(new object[] { "LF001", "LF001" }, new[] { requests[2]["@FormCode"], requests[3]["@FormCode"] });
            // Whatever the scripted rows hold, 成本小计 must be present only when amounts are shown,
            // and GetVoucherWithDetail with false leaves it out too.
            Assert.True(detail.Columns.Contains("成本小计"));
            Assert.False(hiddenDetail.Columns.Contains("成本小计"));
            Assert.False(withForm.Columns.Contains("成本小计"));
            // The detail report filters d.ProductCode directly, with parameters in house,
            // borrower, product order.
            Assert.EndsWith(" and  f.HouseCode=@HouseCode and Borrower=@Borrower and  d.ProductCode=@ProductCode order by f.AuditTime", requests[4].Text);
            Assert.Equal(new object[] { "0101", "张三", "P01" }, requests[4].Parameters.Select(p => p.Value));
            Assert.EndsWith(period + " order by f.AuditTime", requests[5].Text);
            // GetDetailSum filters forms inside a subquery and applies the product filter outside
            // it, before grouping by product code.
            Assert.Contains("from LoanForm f  WHERE f.Status=2 and FormType<>2 " + period + " and  f.HouseCode=@HouseCode and Borrower=@Borrower)  and Productcode=@ProductCode group by Productcode", requests[6].Text);
            Assert.Equal(new object[] { "0101", "张三", "P01" }, requests[6].Parameters.Select(p => p.Value));
            Assert.Contains("FormType=2 " + period + ")  group by Productcode", requests[7].Text);
            // The 数量 value comes back as it is from the scripted row.
            Assert.Equal(10, sum.Rows[0]["数量"]);
        }
    }
}
