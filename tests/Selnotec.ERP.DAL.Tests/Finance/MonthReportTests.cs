/*
 * Checks MonthReport's three reads of prepayment data: monthly totals grouped by date, the detail
 * rows for one month, and the ProcPrePayAnalyzeReport procedure. Each returns a DataSet whose
 * first table carries the rows.
 */
using System.Linq;
using Selnotec.ERP.DAL.Finance;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Finance
{
    public class MonthReportTests : StandInTest
    {
        public MonthReportTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void MonthlyPrePaymentsAreSummedDetailedAndAnalysed()
        {
            Server.Query("FROM PrePayMonthReport ppmr GROUP BY ppmr.Date", call => Answer.Rows(Data.Table("Date,PrePayPrice", Data.Row("202611", 120.5m))));
            // The server echoes @Date into the row, so the detail read shows which month was sent.
            Server.Query("SELECT * FROM PrePayMonthReport where date = @Date", call => Answer.Rows(Data.Table("Date,PrePayPrice", Data.Row(call["@Date"], 20m))));
            Server.Procedure("ProcPrePayAnalyzeReport", "@Condition nvarchar(4000)", call => Data.One("FormCode", 2012345L));

            MonthReport report = new MonthReport();
            Assert.Equal(120.5m, report.GetMonthMaster().Tables[0].Rows[0]["PrePayPrice"]);
            Assert.Equal("202611", report.GetMonthDetail("202611").Tables[0].Rows[0]["Date"]);
            // A null month is still sent, as an empty @Date string, which r[2] checks below.
            report.GetMonthDetail(null);
            Assert.Equal(2012345L, report.GetPrePayAnalyzeReport(" and ExpressCompanyID=5").Tables[0].Rows[0]["FormCode"]);

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "202611", "" }, new[] { r[1], r[2] }.Select(x => x["@Date"]));
            // The condition fragment is passed through unchanged, leading space included, as the
            // procedure's single @Condition argument.
            Assert.Equal(" and ExpressCompanyID=5", r[3]["@Condition"]);
        }
    }
}
