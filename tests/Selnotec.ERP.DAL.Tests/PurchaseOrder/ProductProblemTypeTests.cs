/*
 * Checks ProductProblemType against stubbed quality procedures. It reads problem types, adds and
 * renames a type, updates and adds a problem, and checks that a name is distinct. It then inspects
 * the single recorded request for each write. Stub answers are built with the Rows helper imported
 * from PurchasingKit.
 */
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.PurchaseOrder;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.PurchaseOrder
{
    public class ProductProblemTypeTests : StandInTest
    {
        public ProductProblemTypeTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void ManagesProblemTypesAndProblems()
        {
            Server.Procedure("ProcQualityProblemSelect", "", Rows("CodeNo,CodeDesc", Data.Row("3", "z3")));
            // AddProductProblemType returns the @Result output, so the true given here is what the
            // Assert.True below sees.
            Server.Procedure("ProcProductProblemTypeInsert", "@CodeNo nvarchar(10), @CodeDesc nvarchar(50), @CodeValue int, @CreateBy nvarchar(20), @Result bit output",
                new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcQualityProblemSelectByProblemType", "@ProblemType nvarchar(10)", Rows("ProblemName", Data.Row("z6")));
            Server.Procedure("ProcProductProblemTypeUpdate", "@CodeNo nvarchar(10), @CodeDesc nvarchar(50), @UpdateBy nvarchar(20)", Answer.Affected(1));
            Server.Procedure("ProcQualityProductProblemTypeUpdate", "@ProblemName nvarchar(50), @ProblemTypeId int", Answer.Affected(1));
            Server.Procedure("ProcQualityProductProblemTypeInsert", "@ProblemName nvarchar(50), @CategoryId nvarchar(10)", Answer.Affected(1));
            Server.Procedure("ProcQualityProblemDistinctCheck", "@ProblemName nvarchar(50), @CategoryId nvarchar(10), @Exists bit output",
                new Answer { Outputs = { ["@Exists"] = false } });

            var dal = new ProductProblemType();
            Assert.Equal("z3", dal.GetProductProblem().Tables[0].Rows[0]["CodeDesc"]);
            // The code "3" is sent both as @CodeNo and, converted to the number 3, as @CodeValue.
            // The third argument becomes @CreateBy.
            Assert.True(dal.AddProductProblemType("3", "z3", "z1"));
            Assert.Equal("z6", dal.GetQualityProblemByProblemType("3").First());
            dal.UpdateProductProblemType("3", "z4", "z2");
            // The numeric second argument is sent as @ProblemTypeId.
            dal.UpdateProductProblem("z6", 3);
            dal.AddProductProblem("z5", "12");
            // The result is the @Exists output. It is stubbed false, so the check reports the name
            // as not yet present.
            Assert.False(dal.CheckQualityProblemDistinct("z5", "12"));

            // Single also proves that each of these procedures was called exactly once.
            var insert = Server.Requests.Single(r => r.Text == "ProcProductProblemTypeInsert");
            Assert.Equal("3", insert["@CodeNo"]);
            Assert.Equal(3, insert["@CodeValue"]);
            Assert.Equal("z1", insert["@CreateBy"]);
            Assert.Equal("z2", Server.Requests.Single(r => r.Text == "ProcProductProblemTypeUpdate")["@UpdateBy"]);
            Assert.Equal(3, Server.Requests.Single(r => r.Text == "ProcQualityProductProblemTypeUpdate")["@ProblemTypeId"]);
            Assert.Equal("12", Server.Requests.Single(r => r.Text == "ProcQualityProductProblemTypeInsert")["@CategoryId"]);
        }
    }
}
