/*
 * Exercises ScrapDetailData's editable copy of a form's lines in scrapdetailModify. The copy is
 * rebuilt from scrapdetail, single lines are deleted, added and re-quantified, and lines are
 * applied, cleared and taken out of stock. Procedure calls report success through a bit @rs
 * output, while the copy's SQL texts report it through the rows they touch. Declare sets both, so
 * one helper serves the passing and the failing case.
 */
using System.Linq;
using Selnotec.ERP.DAL.Defective;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Defective
{
    public class ScrapDetailDataTests : StandInTest
    {
        public ScrapDetailDataTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>Declares every scrap-detail procedure answering @rs with this flag, and the copy's texts with this count.</summary>
        private void Declare(bool rs, int rows)
        {
            // Full-line procedures share this signature; the quantity-only ones use the shorter
            // one below.
            const string line = "@Index int, @ScrapNo nvarchar(20), @ProductCode nvarchar(20), @ProductName nvarchar(100), @Quality int, @Unit nvarchar(10), @Size nvarchar(20), @UpdateBy nvarchar(20), @UpdateTime datetime, @rs bit output";
            const string quantity = "@Index int, @ScrapNo nvarchar(20), @ProductCode nvarchar(20), @Quality int, @rs bit output";
            Server.Procedure("ProcScrapDetailModifyAdd", line, call => new Answer { Outputs = { ["@rs"] = rs } });
            Server.Procedure("ProcScrapDetailEdit", line, call => new Answer { Outputs = { ["@rs"] = rs } });
            Server.Procedure("ProcScrapDetailModifyEdit", quantity, call => new Answer { Outputs = { ["@rs"] = rs } });
            Server.Procedure("ProcScrapRejectEditBrokenQuality", quantity, call => new Answer { Outputs = { ["@rs"] = rs } });
            Server.Procedure("ProcScrapDetailEditBatch", "@Index int, @ScrapNo nvarchar(20), @UpdateBy nvarchar(20), @rs bit output", call => new Answer { Outputs = { ["@rs"] = rs } });
            Server.Procedure("ProcScrapDetailClear", "@Index int, @ScrapNo nvarchar(20), @rs bit output", call => new Answer { Outputs = { ["@rs"] = rs } });
            Server.Procedure("ProcScrapDetailOutStock", "@Index int, @ScrapNo nvarchar(20), @ProductCode nvarchar(20), @Quality int, @IP nvarchar(20), @rs bit output", call => new Answer { Outputs = { ["@rs"] = rs } });
            Server.Procedure("ProcScrapDetailBatchOutStock", "@Index int, @ScrapNo nvarchar(20), @IP nvarchar(20), @rs bit output", call => new Answer { Outputs = { ["@rs"] = rs } });
            // The delete fragment answers both the whole-form delete and DeleteDetailModify's
            // delete of one product.
            Server.Query("delete from scrapdetailModify where scrapNo=", call => Answer.Affected(rows));
            Server.Query("insert into scrapdetailModify select * from scrapdetail where scrapNo=", call => Answer.Affected(rows));
        }

        [Fact]
        public void TheEditableCopyIsRebuiltEditedAndAppliedAndTheLinesGoOutOfStock()
        {
            // Success flag and one row touched, so each call below should return true.
            Declare(true, 1);
            Server.Query("select * from scrapdetail where scrapNo=", call => Answer.Rows(Data.Table("ScrapNo,ProductCode,Quality", Data.Row("BF001", "P01", 3))));

            ScrapDetailData dal = new ScrapDetailData();
            // The number is trimmed and upper-cased into the SQL literal, giving scrapNo='BF001'.
            Assert.Equal("P01", dal.GetDetailbyScrapID(" bf001").Tables[0].Rows[0]["ProductCode"]);
            // Sends the delete and then the insert, so Requests[1] and [2] hold them in that
            // order.
            Assert.True(dal.UpdateModifyByDetail("bf001"));
            // The product code goes as @ProductCode while the number is inlined into the text.
            Assert.True(dal.DeleteDetailModify("bf001", "P02"));
            Assert.True(dal.InsertDetailModify("BF001", "P03", "衬衫", 4, "件", "L", "upd"));
            Assert.True(dal.ScrapDetailModify("BF001", "P03", 5));
            Assert.True(dal.InsertScrapDetail("BF001", "P04", "裤子", 2, "条", "M", "upd"));
            Assert.True(dal.InsertScrapDetailBatch("BF001", "upd"));
            Assert.True(dal.ClearScrapDetail("BF001"));
            Assert.True(dal.OutStock("BF001", "P01", 3, "10.0.0.1"));
            Assert.True(dal.OutStockBatch("BF001", "10.0.0.1"));
            Assert.True(dal.ScrapReject("BF001", "P01", 1));

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("select * from scrapdetail where scrapNo='BF001'", requests[0].Text);
            Assert.Equal(new[] { "delete from scrapdetailModify where scrapNo='BF001'", "insert into scrapdetailModify select * from scrapdetail where scrapNo='BF001'" }, new[] { requests[1].Text, requests[2].Text });
            Assert.Equal("delete from scrapdetailModify where scrapNo='BF001' and productCode=@ProductCode", requests[3].Text);
            Assert.Equal("P02", requests[3]["@ProductCode"]);
            // Gives the procedure behind each call in order. InsertDetailModify uses
            // ProcScrapDetailModifyAdd, ScrapDetailModify uses ProcScrapDetailModifyEdit,
            // InsertScrapDetail uses ProcScrapDetailEdit, InsertScrapDetailBatch uses
            // ProcScrapDetailEditBatch, and ScrapReject uses ProcScrapRejectEditBrokenQuality.
            Assert.Equal(new[] { "ProcScrapDetailModifyAdd", "ProcScrapDetailModifyEdit", "ProcScrapDetailEdit", "ProcScrapDetailEditBatch", "ProcScrapDetailClear", "ProcScrapDetailOutStock", "ProcScrapDetailBatchOutStock", "ProcScrapRejectEditBrokenQuality" },
                requests.Skip(4).Select(r => r.Text));
            // @Index is sent as 1 on the add, with the scrap number passed through as given.
            Assert.Equal(new object[] { 1, "BF001", "P03", "衬衫", 4, "件", "L", "upd" }, new[] { "@Index", "@ScrapNo", "@ProductCode", "@ProductName", "@Quality", "@Unit", "@Size", "@UpdateBy" }.Select(n => requests[4][n]));
            Assert.Equal(new object[] { "P03", 5 }, new[] { requests[5]["@ProductCode"], requests[5]["@Quality"] });
            Assert.Equal(new object[] { "P04", "裤子", 2 }, new[] { requests[6]["@ProductCode"], requests[6]["@ProductName"], requests[6]["@Quality"] });
            Assert.Equal("upd", requests[7]["@UpdateBy"]);
            // Requests[8] is ClearScrapDetail's, so the single-line out-of-stock sits at index 9.
            Assert.Equal(new object[] { "P01", 3, "10.0.0.1" }, new[] { requests[9]["@ProductCode"], requests[9]["@Quality"], requests[9]["@IP"] });
            Assert.Equal("10.0.0.1", requests[10]["@IP"]);
            Assert.Equal(new object[] { "P01", 1 }, new[] { requests[11]["@ProductCode"], requests[11]["@Quality"] });
        }

        [Fact]
        public void AFalseFlagOrNoRowTouchedGivesFalse()
        {
            // Every @rs is false and both copy texts report zero rows touched.
            Declare(false, 0);
            ScrapDetailData dal = new ScrapDetailData();

            // Both texts are still sent with zero rows, which is why Requests[2] below is
            // DeleteDetailModify's delete.
            Assert.False(dal.UpdateModifyByDetail("BF001"));
            Assert.False(dal.DeleteDetailModify("BF001", null));
            Assert.False(dal.InsertScrapDetailBatch("BF001", "upd"));
            // A null product code is bound as an empty string rather than left out.
            Assert.Equal("", Server.Requests[2]["@ProductCode"]);
        }
    }
}
