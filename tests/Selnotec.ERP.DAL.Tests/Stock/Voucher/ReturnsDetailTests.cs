/*
 * This test checks that ReturnsDetail sends a return line's eleven values to its insert procedure
 * in order. It also checks that each listing passes the returns code, the notice code, or the
 * condition and house to its own procedure.
 */
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class ReturnsDetailTests : StandInTest
    {
        /// <summary>
        /// This declaration is shared by the insert and the three procedures keyed by returns code.
        /// </summary>
        private const string Code = "@ReturnsCode varchar(20)";

        public ReturnsDetailTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void LinesAreAddedAndListedByReturnNoticeAndCondition()
        {
            Server.Procedure("ProcReturnsDetailInsertEx", Code + ", @ProductCode varchar(20), @SuitCode varchar(20), @SuitRowNo int, @ProductName nvarchar(100), @Amount int, @SellPrice decimal(18,2), @Discount decimal(18,2), @Size nvarchar(20), @ReasonID varchar(10), @Remark nvarchar(200)", c => Answer.Affected(1));
            Server.Procedure("ProcReturnsDetailSelectByReturnsCode", Code, c => Data.One("ProductCode", "P1"));
            Server.Procedure("ProcReturnsDetailSelectByReturnsCodeWithPos", Code, c => Data.One("QualityPos", "A-01"));
            Server.Procedure("ProcReturnsSumPoints", Code, c => Data.One("Points", 30));
            Server.Procedure("ProcReturnsDetailSelectByNoticeCode", "@NoticeCode varchar(20)", c => Data.One("ProductCode", "P2"));
            Server.Procedure("ProcReturnsDetailSumByCondition", "@Condition nvarchar(2000), @HouseCode varchar(20)", c => Data.One("Amount", 9));

            var detail = new ReturnsDetail();
            // The arguments follow the procedure's parameter order, from returns code to remark.
            detail.Add("TH1", "P1", "T1", 2, "衬衫", 1, 99.5m, 0.9m, "L", "03", "退货");
            Assert.Equal("P1", detail.ListByReturnsCode("TH1").Tables[0].Rows[0][0]);
            Assert.Equal("A-01", detail.ListByReturnsCodeWithPos("TH1").Tables[0].Rows[0][0]);
            // GetReturnSumPoints returns a DataTable directly, while the other listings return a
            // DataSet.
            Assert.Equal(30, detail.GetReturnSumPoints("TH1").Rows[0]["Points"]);
            Assert.Equal("P2", detail.ListByNoticeCode("TZ1").Tables[0].Rows[0][0]);
            Assert.Equal(9, detail.GetSumByCondition("where 1=1", "SZ").Tables[0].Rows[0][0]);

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "TH1", "P1", "T1", 2, "衬衫", 1, 99.5m, 0.9m, "L", "03", "退货" }, r[0].Parameters.Select(p => p.Value));
            // Requests 1 to 3 are the two lookups by returns code and the points sum.
            Assert.All(r.Skip(1).Take(3), x => Assert.Equal("TH1", x["@ReturnsCode"]));
            Assert.Equal("TZ1", r[4]["@NoticeCode"]);
            // The condition text and the house are passed as bound values.
            Assert.Equal(new object[] { "where 1=1", "SZ" }, r[5].Parameters.Select(p => p.Value));
        }
    }
}
