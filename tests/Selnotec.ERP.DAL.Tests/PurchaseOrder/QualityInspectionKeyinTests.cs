/*
 * Checks QualityInspectionKeyin: order reads, entering a quality report, changing a report, and
 * updating an order's rates. Entering writes a header, then each detail line, then each problem in
 * one transaction. The header returns the new inspection id, and the success flag of each line
 * decides commit or rollback. A committed report is then approved only when its quality rate is
 * high enough. Changing a report replaces its problems and lines in one transaction.
 */
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.PurchaseOrder;
using Selnotec.Services.Manufacture.Purchase.DTO;
using Selnotec.Services.Products.DTO;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.PurchaseOrder
{
    public class QualityInspectionKeyinTests : StandInTest
    {
        public QualityInspectionKeyinTests(StandInFixture fixture) : base(fixture) { }

        private void DeclareWrites(bool detailSucceeds)
        {
            Server.Procedure("ProcQualityReportInsert",
                "@PurchaseCode nvarchar(50), @SerialId int, @Checker nvarchar(20), @ArriveNumber int, @CheckNumber int, @Quality int, @QualityRate decimal(18,4), @InspectionId int output, @Success bit output",
                new Answer { Outputs = { ["@InspectionId"] = 41, ["@Success"] = true } });
            Server.Procedure("ProcQualityReportDetailInsert", "@InspectionId int, @ProductCode nvarchar(20), @SpotCheckNumber int, @BrokenNumber int, @Success bit output",
                new Answer { Outputs = { ["@Success"] = detailSucceeds } });
            Server.Procedure("ProcQualityProblemInsert", "@InspectionId int, @ProblemTypeId int, @ProblemTypeNumber int, @Success bit output",
                new Answer { Outputs = { ["@Success"] = true } });
            Server.Procedure("ProcQualityInspectionApprove", QualityInspectionApproveTests.ApproveParameters, Answer.Affected(1));
            Server.Procedure("ProcQualityInspectionUpdate", "@InspectionId int, @ArriveNumber int, @CheckNumber int, @Quality int, @QualityRate decimal(18,4)", Answer.Affected(1));
            Server.Procedure("ProcQualityInspectionProblemDelete", "@InspectionId int", Answer.Affected(1));
            Server.Procedure("ProcQualityInspectionDetailDelete", "@InspectionId int", Answer.Affected(1));
        }

        /// <summary>
        /// A report with one serial (7), one detail line and one problem. Only the quality rate
        /// varies between tests: 0.96 is approved automatically and 0.5 is not.
        /// </summary>
        private static QualityInspectionDTO Report(decimal qualityRate)
        {
            return new QualityInspectionDTO
            {
                InspectionId = 41,
                PurchaseOrderId = "J100",
                ProductSerial = new List<ProductSerialDTO> { new ProductSerialDTO { SerialId = 7 } },
                Checker = "z3",
                ArriveNumber = 100,
                CheckNumber = 10,
                Quality = 9,
                QualityRate = qualityRate,
                ProductDetails = new List<QualityInspectionDetailDTO> { new QualityInspectionDetailDTO { ProductId = "P1", SpotCheckNumber = "10", BrokenNumber = "1" } },
                Problems = new List<QualityProblemDTO> { new QualityProblemDTO { ProblemTypeId = 3, ProblemTypeNumber = 1 } }
            };
        }

        [Fact]
        public void ReadsOrderAndKeysInAReportThatIsApprovedAutomatically()
        {
            Server.Procedure("ProcQualityReportSelect", "", Rows("InspectionId", Data.Row(41)));
            Server.Procedure("ProcQualityInspectionInputCheck", "@PurchaseCode nvarchar(50), @SerialId int, @Result int output", new Answer { Outputs = { ["@Result"] = 3 } });
            Server.Procedure("ProcQualityInspectionPurchaseInfoSelect", "@PurchaseCode nvarchar(50)", Rows("SupplierName", Data.Row("z2")));
            Server.Procedure("ProcProductSerialNameSelect", "", Rows("SerialName", Data.Row("z1")));
            Server.Procedure("ProcQualityInspectionProductDetailSelect", "@PurchaseCode nvarchar(50), @SerialId int", Rows("ProductCode", Data.Row("P1")));
            DeclareWrites(true);

            var dal = new QualityInspectionKeyin();
            Assert.Equal(41, dal.GetQualityReportInfo("J100").First());
            Assert.Equal(3, dal.QualityInspectionInputCheck("J100", 7));
            Assert.Equal("z2", dal.GetOrderInfoById("J100").First());
            Assert.Equal("z1", dal.GetProductSerialName("J100").First());
            Assert.Equal("P1", dal.GetProductDetailByOrderIdSerialId("J100", 7).First());
            var report = Report(0.96m);
            // The id is cleared so the assertion below proves that AddQualityInspection writes the
            // @InspectionId output (41) back into the report.
            report.InspectionId = 0;
            dal.AddQualityInspection(report);

            Assert.Equal(41, report.InspectionId);
            Assert.Equal(7, Server.Requests.Single(r => r.Text == "ProcQualityInspectionInputCheck")["@SerialId"]);
            // The StartsWith filter also catches the earlier ProcQualityReportSelect read. That
            // read appears first and is skipped by Skip(1) below.
            var writes = Server.Requests.Where(r => r.Text.StartsWith("ProcQualityReport") || r.Text == "ProcQualityProblemInsert").ToList();
            Assert.Equal(new[] { "ProcQualityReportSelect", "ProcQualityReportInsert", "ProcQualityReportDetailInsert", "ProcQualityProblemInsert" }, writes.Select(r => r.Text));
            // The serial sent with the header comes from the report's ProductSerial list, here
            // SerialId 7.
            Assert.Equal(7, writes[1]["@SerialId"]);
            Assert.Equal(41, writes[2]["@InspectionId"]);
            // The detail's SpotCheckNumber is the string "10" and is sent as the integer 10.
            Assert.Equal(10, writes[2]["@SpotCheckNumber"]);
            Assert.Equal(3, writes[3]["@ProblemTypeId"]);
            Assert.All(writes.Skip(1), r => Assert.Equal(TransactionOutcome.Committed, r.Outcome));
            // The header and the problem insert run in the same transaction.
            Assert.Equal(writes[1].TransactionId, writes[3].TransactionId);
            // The approval uses the new inspection id and the report's Checker as @Approver.
            var approve = Server.Requests.Single(r => r.Text == "ProcQualityInspectionApprove");
            Assert.Equal(41, approve["@InspectionId"]);
            Assert.Equal("z3", approve["@Approver"]);
        }

        [Fact]
        public void AFailedLineRollsBackTheReportAndSkipsApproval()
        {
            DeclareWrites(false);

            // The detail line reports failure, so the problem insert and the approval are never
            // sent. The call still returns normally.
            new QualityInspectionKeyin().AddQualityInspection(Report(0.99m));

            var writes = Server.Requests;
            Assert.Equal(new[] { "ProcQualityReportInsert", "ProcQualityReportDetailInsert" }, writes.Select(r => r.Text));
            Assert.All(writes, r => Assert.Equal(TransactionOutcome.RolledBack, r.Outcome));
        }

        [Fact]
        public void AReportBelowTheRuleIsNotApproved()
        {
            DeclareWrites(true);

            // The rate of 0.5 is below the approval rule, so the report is committed without an
            // approval request.
            new QualityInspectionKeyin().AddQualityInspection(Report(0.5m));

            Assert.DoesNotContain(Server.Requests, r => r.Text == "ProcQualityInspectionApprove");
            Assert.Equal(TransactionOutcome.Committed, Server.Requests.Last().Outcome);
        }

        [Fact]
        public void ModifyReplacesProblemsAndLinesInOneTransaction()
        {
            DeclareWrites(true);

            // The existing id 41 is reused. Old problems are deleted before new ones are inserted,
            // then the same is done for detail lines, all in one committed transaction.
            new QualityInspectionKeyin().ModifyQualitInspection(Report(0.5m));

            var r = Server.Requests;
            Assert.Equal(new[] { "ProcQualityInspectionUpdate", "ProcQualityInspectionProblemDelete", "ProcQualityProblemInsert", "ProcQualityInspectionDetailDelete", "ProcQualityReportDetailInsert" },
                r.Select(q => q.Text));
            Assert.Equal(100, r[0]["@ArriveNumber"]);
            Assert.All(r, q => Assert.Equal(41, q["@InspectionId"]));
            Assert.All(r, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
            Assert.Single(r.Select(q => q.TransactionId).Distinct());
        }

        [Fact]
        public void AFailedLineRollsBackTheWholeModification()
        {
            DeclareWrites(false);

            // The failing detail insert is the last request sent, and the header update and both
            // deletes before it are rolled back with it.
            new QualityInspectionKeyin().ModifyQualitInspection(Report(0.5m));

            Assert.Equal("ProcQualityReportDetailInsert", Server.Requests.Last().Text);
            Assert.All(Server.Requests, q => Assert.Equal(TransactionOutcome.RolledBack, q.Outcome));
        }

        [Fact]
        public void UpdatesOrderRatesFromTheFirstRowRounded()
        {
            // Only the first row is used; the second row of 1 and 1 is ignored. Its values are
            // rounded to three places: 0.12345 becomes 0.123 and 0.98765 becomes 0.988.
            Server.Procedure("ProcQualityInspectionCheckRateQualityRateSelect", "@PurchaseCode nvarchar(50)",
                Rows("CheckPercentage,QualificationRate", Data.Row(0.12345m, 0.98765m), Data.Row(1m, 1m)));
            Server.Procedure("ProcQualityInspectionPurchaseUpdate", "@PurchaseCode nvarchar(50), @CheckPercentage decimal(18,3), @QualificationRate decimal(18,3)", Answer.Affected(1));

            new QualityInspectionKeyin().UpdateCheckPercentageAndQualificationRate("J100");

            var update = Server.Requests.Single(r => r.Text == "ProcQualityInspectionPurchaseUpdate");
            Assert.Equal("J100", update["@PurchaseCode"]);
            Assert.Equal(0.123m, update["@CheckPercentage"]);
            Assert.Equal(0.988m, update["@QualificationRate"]);
        }
    }
}
