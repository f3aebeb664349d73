/*
 * Checks QualityInspectionApprove: the inspection lists, the detail and problem reads for one
 * inspection, and the approval write with its three parameters.
 */
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.PurchaseOrder;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.PurchaseOrder
{
    public class QualityInspectionApproveTests : StandInTest
    {
        public QualityInspectionApproveTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// Shared with QualityInspectionKeyinTests, which declares the same approval procedure for
        /// its automatic approval.
        /// </summary>
        internal const string ApproveParameters = "@InspectionId int, @SuggestionsId int, @Approver nvarchar(20)";

        [Fact]
        public void ListsAndApprovesInspections()
        {
            Server.Procedure("ProcQualityInspectiontApproveSelect", "", Rows("InspectionId", Data.Row(5)));
            Server.Procedure("ProcQualityInspectionDetailsApproveSelect", "@InspectionId int", Rows("ProductCode", Data.Row("P1")));
            Server.Procedure("ProcQualityInspectionProblemApproveSelect", "@InspectionId int", Rows("ProblemName", Data.Row("z2")));
            Server.Procedure("ProcQualityInspectionApprove", ApproveParameters, Answer.Affected(1));

            var dal = new QualityInspectionApprove();
            Assert.Equal(5, dal.GetQualityInspection().First());
            Assert.Equal("P1", dal.GetQualityInspectionDetails(5).First());
            Assert.Equal("z2", dal.GetQualityInspectionProblems(5).First());
            // The arguments map in order to @InspectionId, @SuggestionsId and @Approver.
            dal.UpdateQualityCheckReport(5, 2, "z1");

            Assert.Equal(5, Server.Requests.Single(r => r.Text == "ProcQualityInspectionProblemApproveSelect")["@InspectionId"]);
            var approve = Server.Requests.Single(r => r.Text == "ProcQualityInspectionApprove");
            Assert.Equal(5, approve["@InspectionId"]);
            Assert.Equal(2, approve["@SuggestionsId"]);
            Assert.Equal("z1", approve["@Approver"]);
        }
    }
}
