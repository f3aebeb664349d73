using System.Linq;
using Selnotec.ERP.DAL.Order.AfterSales;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order.AfterSales
{
    public class NoticeDetailTests : StandInTest
    {
        public NoticeDetailTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void LinesAreAddedCheckedClearedAndListedThroughTheirProcedures()
        {
            // The insert answers @Result true only for notice IN0001, so the same Add with IN9999
            // must come back false. Add returns that output bit.
            Server.Procedure("ProcNoticeDetailInsert2", "@NoticeCode nvarchar(20), @ProductCode nvarchar(20), @SuitCode nvarchar(20), @SuitRowNo int, @ProductName nvarchar(100), @Unit nvarchar(10), "
                + "@Amount int, @SellPrice decimal(18,2), @Size nvarchar(20), @Direction int, @Remark nvarchar(500), @ReasonID nvarchar(10), @Result bit output",
                call => new Answer { Outputs = { ["@Result"] = call["@NoticeCode"].Equals("IN0001") } });
            Server.Procedure("ProcNoticeDetailDelete", "@NoticeCode nvarchar(20), @ProductCode nvarchar(20), @SuitCode nvarchar(20), @SuitRowNo int", call => Answer.Affected(1));
            Server.Procedure("ProcNoticeDetailSelectByNoticeCode", "@NoticeCode nvarchar(20)", call => Answer.Rows(Data.Table("ProductCode,Amount", Data.Row("P001", 2))));
            Server.Procedure("ProcNoticeDetailStoreCheck", "@NoticeCode nvarchar(20), @ProductCode nvarchar(20), @Quality int, @Broken int", call => Answer.Affected(1));
            Server.Procedure("ProcNoticeDetailClear", "@NoticeCode nvarchar(20)", call => Answer.Affected(2));
            Server.Procedure("ProcNoticeDetailSelectReturns", "@NoticeCode nvarchar(20)", call => Data.One("Reason", "尺码"));
            Server.Procedure("ProcNoticeDetailPrintByFormCode", "@FormCode bigint", call => Answer.Rows(Data.Table("ProductCode", Data.Row("P001"), Data.Row("P002"))));

            NoticeDetail detail = new NoticeDetail();
            Assert.True(detail.Add("IN0001", "P001", "S1", 1, "衬衫", "件", 2, 99.5m, "L", 1, "", "3"));
            Assert.False(detail.Add("IN9999", "P001", "S1", 1, "衬衫", "件", 2, 99.5m, "L", 1, "", "3"));
            detail.Delete("IN0001", "P001", "S1", 1);
            Assert.Equal(2, detail.ListByNoticeCode("IN0001").Tables[0].Rows[0]["Amount"]);
            detail.StoreAuditing("IN0001", "P001", 1, 1);
            detail.Clear("IN0001");
            Assert.Equal("尺码", detail.GetReturns("IN0001").Tables[0].Rows[0]["Reason"]);
            // The print procedure answers two rows, so the count shows that every row reaches the
            // caller's table.
            Assert.Equal(2, detail.PrintTableByFormCode(2012345L).Tables[0].Rows.Count);

            Request[] r = Server.Requests.ToArray();
            // The returns procedure is expected with square brackets around its name. Request text
            // is compared exactly, so dropping the brackets fails here.
            Assert.Equal(new[] { "ProcNoticeDetailInsert2", "ProcNoticeDetailInsert2", "ProcNoticeDetailDelete", "ProcNoticeDetailSelectByNoticeCode", "ProcNoticeDetailStoreCheck",
                "ProcNoticeDetailClear", "[ProcNoticeDetailSelectReturns]", "ProcNoticeDetailPrintByFormCode" }, r.Select(x => x.Text));
            Assert.Equal(new object[] { "P001", 1, 2, 99.5m, 1, "3" }, new[] { "@ProductCode", "@SuitRowNo", "@Amount", "@SellPrice", "@Direction", "@ReasonID" }.Select(n => r[0][n]));
            // This compares by position, so Delete must add its four parameters in the declared
            // order.
            Assert.Equal(new object[] { "IN0001", "P001", "S1", 1 }, r[2].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "IN0001", "P001", 1, 1 }, r[4].Parameters.Select(p => p.Value));
            Assert.Equal(2012345L, r[7]["@FormCode"]);
        }
    }
}
