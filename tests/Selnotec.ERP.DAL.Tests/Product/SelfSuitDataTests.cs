/*
 * Tests that SelfSuitData sends each suit and suit-detail operation to the right stored procedure
 * or SQL text with the right parameters, and reads the replies correctly. The first test walks a
 * full life cycle. It adds, edits, clears and adds details, runs several reads and two plain-text
 * queries inside a unit of work, then deletes, and checks Server.Requests by index in that same
 * order. The second test checks that the code and name checks return true only when the query
 * returns a value, and how a null name is sent.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Product;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class SelfSuitDataTests : StandInTest
    {
        public SelfSuitDataTests(StandInFixture fixture) : base(fixture)
        {
        }

        private const string SuitColumns = "@SelfCode varchar(20), @SelfName nvarchar(50), @Amount int, @Discount decimal(18,2), @BeginTime datetime, @EndTime datetime, @IsTrue bit, @QuotaPrice decimal(18,2)";

        [Fact]
        public void ASelfSuitIsAddedEditedDetailedListedAndDeleted()
        {
            // Insert replies only through the output parameter, and Add returns that value, which
            // is checked as 1 below.
            Server.Procedure("ProcSP_SelfSuitInsert", SuitColumns + ", @Result int output", call => new Answer { Outputs = { ["@Result"] = 1 } });
            Server.Procedure("ProcSP_SelfSuitUpdate", SuitColumns, call => Answer.Affected(1));
            Server.Procedure("ProcSP_SelfSuitDelete", "@SelfCode varchar(20)", call => Answer.Affected(1));
            // View echoes the code it was sent, so the returned row carries whatever the caller
            // passed in.
            Server.Procedure("ProcSP_SelfSuitView", "@SelfCode varchar(20)", call => Answer.Rows(Data.Table("SelfCode,SelfName", Data.Row(call["@SelfCode"], "三件套"))));
            Server.Procedure("ProcSP_SelfSuitRelationView", "@SelfCode varchar(20)", call => Data.One("ProductCode", "1000001"));
            Server.Procedure("ProcSP_SelfSuitSelectAll", "", call => Answer.Rows(Data.Table("SelfCode", Data.Row("S1"), Data.Row("S2"))));
            Server.Procedure("ProcSP_SelfSuitSelectValid", "", call => Data.One("SelfCode", "S1"));
            Server.Procedure("ProcSP_SelfDetailInsert", "@SelfCode varchar(20), @ProductCode varchar(20), @ProductName nvarchar(50), @MustNum int, @OrderBy int, @ProductList varchar(500), @ClassType varchar(10)", call => Answer.Affected(1));
            Server.Procedure("ProcSP_SelfDetailClear", "@SelfCode varchar(20)", call => Answer.Affected(3));
            Server.Procedure("ProcSP_SelfDetailSelectWeb", "@SuitType varchar(10)", call => Data.One("ProductCode", "1000003"));
            Server.Procedure("ProcSP_SelfDetailSelect", "@SelfCode varchar(20), @SuitType varchar(10)", call => Data.One("ProductCode", "1000001"));
            // These two are registered as plain SQL text, not procedures, so the matching methods
            // must send exactly this text.
            Server.Query("select ProductCode FROM dbo.SP_SelfRelation WHERE SelfCode =@SelfCode AND SelfType =@SelfType", call => Data.One("ProductCode", "1000004"));
            Server.Query("select w_P_PCID from w_Cateselect(nolock) a WHERE PCID=@CategoryId", call => Data.One("w_P_PCID", 12));

            SelfSuitData data = new SelfSuitData();
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 31);
            Assert.Equal(1, data.Add("S1", "三件套", 3, 0.85m, begin, end, true, 399m));
            data.Edit("S1", "三件套装", 3, 0.8m, begin, end, false, 389m);
            data.ClearDetail("S1");
            data.AddDetail("S1", "1000001", "衬衫", 1, 2, "1000001,1000002", "A");
            Assert.Equal("三件套", data.View("S1").Tables[0].Rows[0]["SelfName"]);
            Assert.Equal("1000001", data.ViewRelation("S1").Tables[0].Rows[0]["ProductCode"]);
            Assert.Equal(2, data.ListAll().Tables[0].Rows.Count);
            Assert.Single(data.ListValid().Tables[0].Rows);
            Assert.Equal("1000003", data.GetWebProduct("A").Tables[0].Rows[0][0]);
            Assert.Equal("1000001", data.GetRelationProduct("S1", "A").Tables[0].Rows[0][0]);
            // Both plain-text queries are called inside a Data.UnitOfWork scope that ends with the
            // using block.
            using (Data.UnitOfWork())
            {
                Assert.Equal("1000004", data.GetRelationProductForCustomSuitImport("S1", "A").Tables[0].Rows[0][0]);
                Assert.Equal(12, data.GetCategorysFOrCustomSuitImport("5").Tables[0].Rows[0][0]);
            }
            data.Delete("S1");

            Request[] requests = Server.Requests.ToArray();
            // Only the first ten requests are procedures in this fixed order; index 10 and 11 are
            // the two plain-text queries and index 12 is the delete.
            Assert.Equal(new[] { "ProcSP_SelfSuitInsert", "ProcSP_SelfSuitUpdate", "ProcSP_SelfDetailClear", "ProcSP_SelfDetailInsert", "ProcSP_SelfSuitView", "ProcSP_SelfSuitRelationView",
                "ProcSP_SelfSuitSelectAll", "ProcSP_SelfSuitSelectValid", "ProcSP_SelfDetailSelectWeb", "ProcSP_SelfDetailSelect" }, requests.Take(10).Select(r => r.Text));
            // Take(8) leaves out the trailing @Result output parameter.
            Assert.Equal(new object[] { "S1", "三件套", 3, 0.85m, begin, end, true, 399m }, requests[0].Parameters.Take(8).Select(p => p.Value));
            // The update is checked by parameter name, comparing only the four fields that changed
            // from the insert.
            Assert.Equal(new object[] { "三件套装", 0.8m, false, 389m }, new[] { "@SelfName", "@Discount", "@IsTrue", "@QuotaPrice" }.Select(n => requests[1][n]));
            Assert.Equal(new object[] { "S1", "1000001", "衬衫", 1, 2, "1000001,1000002", "A" }, requests[3].Parameters.Select(p => p.Value));
            Assert.Equal("A", requests[8]["@SuitType"]);
            Assert.Equal(new object[] { "S1", "A" }, requests[10].Parameters.Select(p => p.Value));
            Assert.Equal("5", requests[11]["@CategoryId"]);
            Assert.Equal("ProcSP_SelfSuitDelete", requests[12].Text);
        }

        [Fact]
        public void ACodeOrNameIsUsedOnlyWhenARowIsFound()
        {
            // An unknown code or name gets a result set with no rows instead of a scalar, so the
            // method must treat that reply as not used.
            Server.Query("select 1 from SP_SelfSuit Where SelfCode=@SelfCode", call => "S1".Equals(call["@SelfCode"]) ? Answer.Scalar(1) : Answer.Rows(Data.Table("x")));
            Server.Query("select 1 from SP_SelfSuit Where SelfName=@SelfName", call => "三件套".Equals(call["@SelfName"]) ? Answer.Scalar(1) : Answer.Rows(Data.Table("x")));

            SelfSuitData data = new SelfSuitData();
            Assert.True(data.IsUsedCode("S1"));
            Assert.False(data.IsUsedCode("S9"));
            Assert.True(data.IsUsedName("三件套"));
            // A null name gives false and is sent as an empty string, as the fourth request
            // confirms.
            Assert.False(data.IsUsedName(null));
            Assert.Equal(string.Empty, Server.Requests[3]["@SelfName"]);
        }
    }
}
