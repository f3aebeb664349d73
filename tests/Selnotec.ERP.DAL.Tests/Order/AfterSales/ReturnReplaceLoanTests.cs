/*
 * Tests ReturnReplaceLoan. The test adds a loan, modifies it, changes its status and logs it, then
 * reads loans, the loan log and confirmed loans. The values each recorded request carried are
 * checked by call order: 0 insert, 1 modify, 2 status, 3 log, 4 to 6 the three reads.
 */
using System.Linq;
using Selnotec.ERP.DAL.Order.AfterSales;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order.AfterSales
{
    public class ReturnReplaceLoanTests : StandInTest
    {
        public ReturnReplaceLoanTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void LoansAreAddedChangedLoggedAndRead()
        {
            // One parameter list serves both the insert and the modify. The insert's copy makes
            // @LoanId an output so that AddLoan can return the new id 31.
            const string LoanParams = "@LoanId int, @OrigFormCode bigint, @NewFormCode bigint, @LoanType nvarchar(10), @LoanMoney decimal(18,2), @Reason nvarchar(500)";
            Server.Procedure("ProcReturnReplacementLoanInsert", LoanParams.Replace("@LoanId int", "@LoanId int output"), call => new Answer { Outputs = { ["@LoanId"] = 31 } });
            Server.Procedure("ProcReturnReplacementLoanModify", LoanParams, call => Answer.Affected(1));
            Server.Procedure("ProcLoanUpdateStatus", "@LoanId int, @LoanStatus nvarchar(10)", call => Answer.Affected(1));
            Server.Query("INSERT INTO ReturnReplacementLoanLog(LoanId,CsNo,IP,LogTxt)", call => Answer.Affected(1));
            Server.Procedure("ProcLoanSelectByCondition", "@Condition nvarchar(4000)", call => Answer.Rows(Data.Table("LoanId,LoanMoney", Data.Row(31, 20m))));
            Server.Query("FROM dbo.ReturnReplacementLoanLog JOIN dbo.Employee", call => Answer.Rows(Data.Table("LoanId,LogTxt", Data.Row(31, "新建"))));
            Server.Query("FROM ReturnReplacementLoan r", call => Answer.Rows(Data.Table("LoanId,LoanTypeId,LoanTypeName", Data.Row(31, "2", "质量折让"))));

            ReturnReplaceLoan loan = new ReturnReplaceLoan();
            int id = loan.AddLoan(2012345L, 2099999L, "2", 20m, "质量");
            loan.ModifyLoan(id, 2012345L, 2099999L, "2", 25m, "质量问题");
            loan.UpdateStatus(id, "2");
            // The IP is passed as null on purpose, and r[3] shows it sent as an empty string.
            loan.AddLog(id, "E01", null, "确认");

            Assert.Equal(31, id);
            Assert.Equal(20m, loan.GetLoans(" LoanStatus='1'").Rows[0]["LoanMoney"]);
            Assert.Equal("新建", loan.GetLoansLog("31").Rows[0]["LogTxt"]);
            Assert.Equal("质量折让", loan.GetConfirmedLoan("2012345").Rows[0]["LoanTypeName"]);
            Request[] r = Server.Requests.ToArray();
            // Skip(1) drops @LoanId, which is first in the insert's list and only receives the
            // output.
            Assert.Equal(new object[] { 2012345L, 2099999L, "2", 20m, "质量" }, r[0].Parameters.Skip(1).Select(p => p.Value));
            // ModifyLoan sends the id that AddLoan returned, followed by the changed money and
            // reason.
            Assert.Equal(new object[] { 31, 2012345L, 2099999L, "2", 25m, "质量问题" }, r[1].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 31, "2" }, r[2].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 31, "E01", "", "确认" }, r[3].Parameters.Select(p => p.Value));
            Assert.Equal(" LoanStatus='1'", r[4]["@Condition"]);
            // The ids passed as strings to GetLoansLog and GetConfirmedLoan are sent as strings,
            // not converted to numbers.
            Assert.Equal("31", r[5]["@LoanId"]);
            Assert.Equal("2012345", r[6]["@OrigFormCode"]);
        }
    }
}
