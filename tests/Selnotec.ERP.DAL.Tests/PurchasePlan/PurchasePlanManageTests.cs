/*
 * Checks PurchasePlanManage, which handles size proportions, purchase plans, plan details and plan
 * logs. Each procedure or SQL fragment is scripted, and the test then asserts on the values
 * returned and the parameters recorded. Most results come back through output parameters: the DAL
 * reads @Rs, @Result, @Connected, @PlanId or @Rts and converts them to a bool, an int or a string.
 * The second test sets those outputs to DBNull to show the fallbacks. The third reads the @Where
 * text that GetPurchasePlan builds from its criteria.
 */
using System;
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.PurchasePlan;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.PurchasePlan
{
    public class PurchasePlanManageTests : StandInTest
    {
        public PurchasePlanManageTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// Shared declaration for the procedures that take only a plan id. It is internal, so other
        /// test classes in the assembly can use it.
        /// </summary>
        internal const string PlanIdParameter = "@PlanId varchar(20)";

        [Fact]
        public void ManagesProportionsPlansDetailsAndLogs()
        {
            // An @Rs of 1 reads back as true here, while the 0 given to
            // ProcProductSizeProportionInsert makes AddProductSizeProportion return false.
            Server.Procedure("ProcProductSerialSizeProportionInsert", "",
                new Answer { Outputs = { ["@Rs"] = 1 } });
            Server.Procedure("ProcProductSizeProportionInsert", "@ProductId varchar(20), @SkuId varchar(20), @Percentage decimal(4,2), @Recorder nvarchar(10), @Rs int output",
                new Answer { Outputs = { ["@Rs"] = 0 } });
            Server.Procedure("ProcProductSizeProportionDelete", "@SerialId int", Answer.Affected(1));
            Server.Procedure("ProcProductSizeProportionDeleteByProductId", "@ProductId varchar(20)", Answer.Affected(1));
            Server.Procedure("ProcProductSizeProportionCheck", "@SerialId int, @Result bit output", new Answer { Outputs = { ["@Result"] = true } });
            // The procedure creates the plan id and returns it through the @PlanId output, and
            // AddPurchasePlan returns that string.
            Server.Procedure("ProcPurchasePlanInsert", "@ProductCount int, @Quantity int, @TotalSum decimal(18,2), @Creater nvarchar(20), @Remarks nvarchar(200), @PlanYear varchar(4), @PlanSeason varchar(10), @PlanId varchar(20) output",
                new Answer { Outputs = { ["@PlanId"] = "PP001" } });
            Server.Procedure("ProcPurchasePlanDetailsInsert", "@PlanId varchar(20), @ClothesCode varchar(20), @Amount int, @UnitPrice decimal(18,2), @ArriveTime datetime, @ArriveTimeSample datetime, @ArriveTimeAccessory datetime, @Result bit output",
                new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcPurchasePlanDetailsDelete", PlanIdParameter, Answer.Affected(1));
            Server.Procedure("ProcPurchasePlanDetailsSelectByPlanId", PlanIdParameter, Rows("ClothesCode", Data.Row("C1")));
            // The approval check returns an int output, which is passed through unchanged (3
            // here).
            Server.Procedure("ProcPurchasePlanApprovedCheck", "@PlanId varchar(20), @Result int output", new Answer { Outputs = { ["@Result"] = 3 } });
            Server.Procedure("ProcPurchasePlanUpdate", "@PlanId varchar(20), @Status int", Answer.Affected(1));
            Server.Procedure("ProcPurchasePlanUpdateByDetails", "@PlanId varchar(20), @ProductCount int, @Quantity int, @TotalSum decimal(18,2)", Answer.Affected(1));
            Server.Procedure("ProcPurchasePlanContractConnected", "@PlanId varchar(20), @Connected bit output", new Answer { Outputs = { ["@Connected"] = true } });
            Server.Procedure("ProcPurchasePlanLogSelect", PlanIdParameter, Rows("Oper", Data.Row("z6")));
            // The log insert reports success through the @Rts output.
            Server.Procedure("ProcPurchasePlanLogInsert", "",
                new Answer { Outputs = { ["@Rts"] = true } });
            Server.Procedure("ProcPurchasePlanDetailsSelectForExcel", "@Condition nvarchar(2000)", Rows("PlanId", Data.Row("PP001")));
            Server.Procedure("ProcPurchasePlanDetailsForModify", PlanIdParameter, Rows("ClothesCode", Data.Row("C2")));
            Server.Procedure("ProcPurchasePlanDetailsSelectForContract", PlanIdParameter, Rows("ClothesCode", Data.Row("C3")));
            Server.Procedure("ProcPurchasePlanYearAndSeasonUpdate", "@PlanId varchar(20), @PlanYear varchar(4), @PlanSeason varchar(10)", Answer.Affected(1));
            // GetAccessoryDetailsForExcel turns its quoted list into @PlanId0, @PlanId1 and so on.
            // GetSerialValues does the same for category codes.
            Server.Query("WHERE PP.Status >= 0 AND pp.PlanId IN (@PlanId0,@PlanId1)", Rows("z1", Data.Row("C1")));
            Server.Query("where np.categorycode in(@CategoryCode0,@CategoryCode1)", Rows("PropertyValue", Data.Row("z3")));
            // CheckIfRejected returns this count as its result.
            Server.Query("SELECT COUNT(*) FROM PurchasePlanLog WHERE PlanId=@PlanId", Answer.Scalar(2));

            var dal = new PurchasePlanManage();
            var day = new DateTime(2012, 6, 1);
            Assert.True(dal.AddProductSerialSizeProportion(11, 2, 0.35m, "z6"));
            Assert.False(dal.AddProductSizeProportion("P1", "C1", 0.5m, "z6"));
            dal.DeleteProductSizeProportion(11);
            dal.DeleteProductSizeProportionByProductId("P1");
            Assert.True(dal.ProductSizeProportionCheck(11));
            // The season text is sent as a Unicode string and asserted unchanged on @PlanSeason.
            Assert.Equal("PP001", dal.AddPurchasePlan(3, 90, 1500m, "z6", "z4", "2012", "春"));
            Assert.True(dal.AddPurchasePlanDetails("PP001", "C1", 30, 50m, day, day, day));
            dal.DeletePurchasePlanDetails("PP001");
            Assert.Equal("C1", dal.GetPurchasePlanDetails("PP001").First());
            Assert.Equal(3, dal.CheckPurchasePlanApproved("PP001"));
            dal.ApprovePurchasePlan("PP001", 1);
            dal.UpdatePurchasePlanByDetails("PP001", 3, 90, 1500m);
            Assert.True(dal.PurchasePlanContractConnectedCheck("PP001"));
            Assert.Equal("z6", dal.GetPurchasePlanLog("PP001").First());
            Assert.True(dal.AddPurchasePlanLog("PP001", 1, "z6", "z7", "z2"));
            Assert.Equal("PP001", dal.GetPurchasePlanDetailsForExcel(" in ('PP001')").First());
            Assert.Equal("C2", dal.GetDetailsForPurchasePlanModify("PP001").First());
            Assert.Equal("C3", dal.GetPurchasePlanDetailsForContract("PP001").First());
            dal.UpdatePlanYearAndSeason("PP001", "2013", "z5");
            // The argument is a quoted, comma-separated list with one doubled quote. The quotes
            // are stripped and the doubling undone, giving the parameters PP001 and P'2.
            Assert.Equal("C1", dal.GetAccessoryDetailsForExcel("'PP001', 'P''2'").First());
            // The plain list 12,13 becomes @CategoryCode0 and @CategoryCode1, with string values.
            Assert.Equal("z3", dal.GetSerialValues("12,13").First());
            Assert.Equal(2, dal.CheckIfRejected("PP001"));

            var r = Server.Requests;
            Assert.Equal(0.35m, r.Single(q => q.Text == "ProcProductSerialSizeProportionInsert")["@Percentage"]);
            var plan = r.Single(q => q.Text == "ProcPurchasePlanInsert");
            Assert.Equal(1500m, plan["@TotalSum"]);
            Assert.Equal("春", plan["@PlanSeason"]);
            Assert.Equal(day, r.Single(q => q.Text == "ProcPurchasePlanDetailsInsert")["@ArriveTimeAccessory"]);
            Assert.Equal(1, r.Single(q => q.Text == "ProcPurchasePlanUpdate")["@Status"]);
            var log = r.Single(q => q.Text == "ProcPurchasePlanLogInsert");
            // Given the int 1, the DAL sends @StatusId as a short, so the assertion compares
            // against (short)1.
            Assert.Equal((short)1, log["@StatusId"]);
            Assert.Equal("z2", log["@Reason"]);
            Assert.Equal("z5", r.Single(q => q.Text == "ProcPurchasePlanYearAndSeasonUpdate")["@PlanSeason"]);
            var excel = r.Single(q => q.Text.Contains("pp.PlanId IN"));
            Assert.Equal("PP001", excel["@PlanId0"]);
            Assert.Equal("P'2", excel["@PlanId1"]);
            Assert.Equal("13", r.Single(q => q.Text.Contains("np.categorycode in"))["@CategoryCode1"]);
            // The last request is CheckIfRejected's count query, bound with the plan id.
            Assert.Equal("PP001", r.Last()["@PlanId"]);
        }

        [Fact]
        public void ChecksReadUnsetOutputsAsNoResult()
        {
            Server.Procedure("ProcPurchasePlanApprovedCheck", "@PlanId varchar(20), @Result int output", new Answer { Outputs = { ["@Result"] = DBNull.Value } });
            Server.Query("SELECT COUNT(*) FROM PurchasePlanLog WHERE PlanId=@PlanId", Answer.Scalar(0));

            var dal = new PurchasePlanManage();
            Assert.Equal(99, dal.CheckPurchasePlanApproved("PP002"));
            Assert.Equal(0, dal.CheckIfRejected("PP002"));
        }

        [Fact]
        public void PlanSearchBuildsItsConditionFromCriteria()
        {
            Server.Procedure("ProcPurchasePlanSelectByCondition", "@Where nvarchar(2000)", Rows("PlanId", Data.Row("PP001")));

            var dal = new PurchasePlanManage();
            var from = new DateTime(2012, 1, 1);
            var to = new DateTime(2012, 2, 1);
            // Every criterion is set. P'1 becomes 'P''1', and status 2 gives (v1.Status =1). The
            // first true flag adds the date range in sortable format, and the second makes
            // category 5 an exact v2.CategoryCode match.
            Assert.Equal("PP001", dal.GetPurchasePlan("P'1", 2, true, from, to, 5, true, 1, "2012", "春").First());
            // An empty id, status 9, both flags off, an eighth argument of 0 and no year or season
            // add nothing, leaving only the ' and 1=1 ' base.
            dal.GetPurchasePlan("", 9, false, from, to, 5, false, 0, null, "");
            // Status 0 gives v1.Status > -1. With the flag off and an eighth argument of 5,
            // category 5 becomes a TopCategoryCode match.
            dal.GetPurchasePlan(null, 0, false, from, to, 5, false, 5, null, null);
            // Status 3 is matched exactly. An eighth argument of 1 gives TopCategoryCode =1, and
            // category 5 moves to ParentCategoryCode.
            dal.GetPurchasePlan(null, 3, false, from, to, 5, false, 1, null, null);

            // @Where is read in call order, so where[i] belongs to the i-th GetPurchasePlan call.
            var where = Server.Requests.Select(q => (string)q["@Where"]).ToList();
            Assert.Equal(" and 1=1  and v1.PlanId='P''1'  and (v1.Status =1)"
                + string.Format(" and datediff(d,'{0:s}',v1.CreateTime)>=0 and datediff(d,'{1:s}',v1.CreateTime)<=0 ", from, to)
                + " and v2.CategoryCode =5 and v1.PlanYear ='2012' and v1.PlanSeason ='春' ", where[0]);
            Assert.Equal(" and 1=1 ", where[1]);
            Assert.Equal(" and 1=1  and v1.Status > -1 and v2.TopCategoryCode =5 ", where[2]);
            Assert.Equal(" and 1=1  and v1.Status =3 and v2.TopCategoryCode =1 and v2.ParentCategoryCode =5 ", where[3]);
        }
    }
}
