/*
 * Checks BacktrackDetail's line insert, sync insert and three listings. Requests are asserted by
 * position, one per call, in call order.
 */
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class BacktrackDetailTests : StandInTest
    {
        public BacktrackDetailTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void LinesAreAddedSyncedAndListed()
        {
            Server.Procedure("ProcBacktrackDetailInsert", "@BacktrackCode varchar(20), @ProductCode varchar(20), @ProductName nvarchar(100), @Unit nvarchar(10), @Size nvarchar(20), @Quality int, @Broken int, @Unrepaired int, @UnitPrice decimal(18,2), @TaxRate decimal(18,4), @Result int output", c => new Answer { Outputs = { ["@Result"] = 1 } });
            Server.Query("insert into Backtrack_Syn", c => Answer.Affected(1));
            Server.Query("as TotalAmount FROM BacktrackDetail WHERE BacktrackCode=@BacktrackCode", c => Answer.Rows(Data.Table("ProductCode,TotalAmount", Data.Row("P1", 5))));
            Server.Query("FROM BacktrackDetail bd left JOIN Clothes c", c => Data.One("ProductCode", "P1"));
            Server.Query("from Backtrack b,BacktrackDetail d,Storage s", c => Answer.Rows(Data.Table("ProductCode,QualityPos", Data.Row("P1", "A-01"))));

            var detail = new BacktrackDetail();
            // Add returns the procedure's @Result output, which is 1 here.
            Assert.Equal(1, detail.Add("FC0001", "P1", "衬衫", "件", "L", 3, 1, 1, 20.5m, 0.17m));
            detail.AddBacktrackSyn("FC0001");
            Assert.Equal(5, detail.ListByBacktrackCode("FC0001").Tables[0].Rows[0]["TotalAmount"]);
            // Each code gets its own parameter (@BacktrackCode0, @BacktrackCode1 and so on) in
            // list order.
            Assert.Single(detail.GetDeatilByBacktrackCodes(new List<string> { "FC0001", "FC0002" }).Rows);
            // An empty list puts one quoted empty item into the IN list instead of parameters,
            // since SQL Server rejects an empty IN list. The handler still answers one row.
            Assert.Single(detail.GetDeatilByBacktrackCodes(new List<string>()).Rows);
            Assert.Equal("A-01", detail.GetDetailWithPos("FC0001").Rows[0]["QualityPos"]);

            Request[] r = Server.Requests.ToArray();
            // The ten inputs are sent in argument order, with the decimals 20.5 and 0.17 kept
            // exact; the @Result output follows them.
            Assert.Equal(new object[] { "FC0001", "P1", "衬衫", "件", "L", 3, 1, 1, 20.5m, 0.17m }, r[0].Parameters.Take(10).Select(p => p.Value));
            Assert.Equal("FC0001", r[1]["@BacktrackCode"]);
            Assert.Equal("FC0001", r[2]["@BacktrackCode"]);
            Assert.Contains("BacktrackCode in (@BacktrackCode0,@BacktrackCode1)", r[3].Text);
            Assert.Equal(new object[] { "FC0001", "FC0002" }, r[3].Parameters.Select(p => p.Value));
            Assert.Contains("BacktrackCode in ('')", r[4].Text);
            Assert.Equal("FC0001", r[5]["@BacktrackCode"]);
        }
    }
}
