/*
 * Checks QualityInspectionQuery: condition-string searches, reading by id, the approval check, and
 * both export paths. Condition text is passed through to the procedures unchanged. The serial
 * export calls a detail procedure and a totals procedure, and appends the totals row to the detail
 * table only when one comes back.
 */
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.PurchaseOrder;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.PurchaseOrder
{
    public class QualityInspectionQueryTests : StandInTest
    {
        public QualityInspectionQueryTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// Both serial-export procedures take the same condition and time-range inputs.
        /// </summary>
        private const string ExportParameters = "@Condition nvarchar(1000), @BeginTime nvarchar(20), @EndTime nvarchar(20)";

        [Fact]
        public void QueriesInspections()
        {
            Server.Procedure("ProcQualityInspectionSelectByConditon", "@Condition nvarchar(1000)", Rows("InspectionId", Data.Row(5)));
            Server.Procedure("ProcQualityInspectionSelectByInspectionId", "@InspectionId int", Rows("PurchaseCode", Data.Row("J1")));
            // Only inspection 5 has a SuggestionsId row; any other id gets an empty table.
            Server.Procedure("ProcQualityInspectionApprovedCheck", "@InspectionId int",
                call => Answer.Rows((int)call["@InspectionId"] == 5 ? Data.Table("SuggestionsId", Data.Row(2)) : Data.Table("SuggestionsId")));
            Server.Procedure("ProcQualityInspectionSelectForExport", "@Condition nvarchar(1000)", Rows("ProductCode,Amount", Data.Row("P1", 3)));
            Server.Procedure("ProcQualityInspectionProblemIdNameSelect", "", Rows("ProblemId,ProblemName", Data.Row(1, "z2")));

            var dal = new QualityInspectionQuery();
            Assert.Equal(5, dal.GetQualityInspectionByCondtion(" and 1=1").First());
            Assert.Equal("J1", dal.GetQualityInspectionByInspectionId(5).First());
            // The approval check returns the SuggestionsId as a string, "2" here, and null when no
            // row comes back.
            Assert.Equal("2", dal.CheckQualityInspectionApproved(5));
            Assert.Null(dal.CheckQualityInspectionApproved(6));
            // With false, only the first list entry is used, as @Condition for the single export
            // procedure.
            Assert.Equal(3, dal.GetQualityInspectionDetailsForExport(new List<string> { " and a=1" }, false).Rows[0]["Amount"]);
            Assert.Equal("z2", dal.GetQualityInspectionProblemIdName().Rows[0]["ProblemName"]);

            Assert.Equal(" and 1=1", Server.Requests.Single(r => r.Text == "ProcQualityInspectionSelectByConditon")["@Condition"]);
            Assert.Equal(" and a=1", Server.Requests.Single(r => r.Text == "ProcQualityInspectionSelectForExport")["@Condition"]);
        }

        [Fact]
        public void SerialExportAppendsTheTotalsRowOnlyWhenThereIsOne()
        {
            Server.Procedure("ProcQualityInspectionSelectShowProblemsForExport", ExportParameters, Rows("ProductCode,Amount", Data.Row("P1", 3)));
            // For condition c1 the totals procedure returns one row with an extra column;
            // otherwise it returns no rows.
            Server.Procedure("ProcQualityInspectionShowProblemsSumForExport", ExportParameters,
                call => Answer.Rows((string)call["@Condition"] == "c1" ? Data.Table("ProductCode,Amount,Other", Data.Row("z1", 3, "x")) : Data.Table("ProductCode,Amount")));

            var dal = new QualityInspectionQuery();
            // With true, the list is read in order as the condition, the begin time and the end
            // time.
            var withSum = dal.GetQualityInspectionDetailsForExport(new List<string> { "c1", "2012-01-01", "2012-02-01" }, true);
            var withoutSum = dal.GetQualityInspectionDetailsForExport(new List<string> { "c2", "2012-01-01", "2012-02-01" }, true);

            // The totals row is appended after the detail rows, and only the two detail columns
            // are kept. The extra Other column is dropped, so the column count stays 2.
            Assert.Equal(new object[] { "P1", "z1" }, withSum.Rows.Cast<System.Data.DataRow>().Select(r => r["ProductCode"]).ToArray());
            Assert.Equal(2, withSum.Columns.Count);
            // No totals row came back for c2, so only the single detail row remains.
            Assert.Single(withoutSum.Rows);
            var sum = Server.Requests.First(r => r.Text == "ProcQualityInspectionShowProblemsSumForExport");
            Assert.Equal("2012-01-01", sum["@BeginTime"]);
            Assert.Equal("2012-02-01", sum["@EndTime"]);
        }
    }
}
