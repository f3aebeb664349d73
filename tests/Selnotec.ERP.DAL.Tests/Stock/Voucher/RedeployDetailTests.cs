using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class RedeployDetailTests : StandInTest
    {
        private const string Line = "@RedeployCode varchar(20), @ProductCode varchar(20), @ProductName nvarchar(100), @Unit nvarchar(10), @Size nvarchar(20), @Quality int, @Broken int, @Result int output, @CurQuality int output, @CurBroken int output";

        public RedeployDetailTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void LinesAreAddedChangedDeletedAndListed()
        {
            // The plain insert answers 1 with current amounts 7 and 1.
            Server.Procedure("ProcRedeployDetailInsert", Line, c => new Answer { Outputs = { ["@Result"] = 1, ["@CurQuality"] = 7, ["@CurBroken"] = 1 } });
            // The unit-of-work insert answers -1 with 0 and 2, so the asserts show which procedure
            // ran.
            Server.Procedure("ProcRedeployDetailInsertUserWithIUnitWork", Line, c => new Answer { Outputs = { ["@Result"] = -1, ["@CurQuality"] = 0, ["@CurBroken"] = 2 } });
            Server.Procedure("ProcRedeployDetailDelete", "@RedeployCode varchar(20), @ProductCode varchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcRedeployDetailUpdateQuality", "@RedeployCode varchar(20), @ProductCode varchar(20), @Amount int, @Result int output, @CurAmount int output", c => new Answer { Outputs = { ["@Result"] = 1, ["@CurAmount"] = 5 } });
            Server.Procedure("ProcRedeployDetailUpdateBroken", "@RedeployCode varchar(20), @ProductCode varchar(20), @Amount int, @Result int output, @CurAmount int output", c => new Answer { Outputs = { ["@Result"] = 0, ["@CurAmount"] = 1 } });
            Server.Procedure("ProcRedeployDetailSelectByRedeployCode", "@RedeployCode varchar(20)", c => Data.One("ProductCode", "P1"));
            Server.Query("s.Quality as QualityStorage from RedeployDetail d,Redeploy r,Storage s", c => Answer.Rows(Data.Table("ProductCode,QualityStorage", Data.Row("P1", 9))));
            // true joins on the source house (FromWhere) and answers A-01. false joins on the
            // target house (ToWhere) and answers B-01.
            Server.Query("r.FromWhere=s.HouseCode and s.ProductCode=d.ProductCode and d.RedeployCode=@redeployCode order by QualityPos", c => Data.One("QualityPos", "A-01"));
            Server.Query("r.ToWhere=s.HouseCode and s.ProductCode=d.ProductCode and d.RedeployCode=@redeployCode order by QualityPos", c => Data.One("QualityPos", "B-01"));

            var detail = new RedeployDetail();
            Assert.Equal(1, detail.Add("DB1", "P1", "衬衫", "件", "L", 3, 1, out int curQuality, out int curBroken));
            Assert.Equal(new[] { 7, 1 }, new[] { curQuality, curBroken });
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                // The -1 from the procedure is returned as is, and the outputs overwrite the
                // variables that the first Add filled.
                Assert.Equal(-1, detail.AddByIunitWork("DB1", "P2", "裤子", "件", "M", 1, 0, out curQuality, out curBroken));
                uow.Complete();
            }
            Assert.Equal(new[] { 0, 2 }, new[] { curQuality, curBroken });
            detail.Delete("DB1", "P2");
            Assert.Equal(1, detail.UpdateQuality("DB1", "P1", 4, out int curAmount));
            Assert.Equal(5, curAmount);
            // A result of 0 is passed back unchanged together with its current amount.
            Assert.Equal(0, detail.UpdateBroken("DB1", "P1", 2, out curAmount));
            Assert.Equal(1, curAmount);
            Assert.Single(detail.ListByRedeployCode("DB1").Tables[0].Rows);
            Assert.Equal(9, detail.ListByRedeployCodeWithStorage("DB1").Tables[0].Rows[0]["QualityStorage"]);
            Assert.Equal("A-01", detail.GetDetailWithStockPos("DB1", true).Rows[0]["QualityPos"]);
            Assert.Equal("B-01", detail.GetDetailWithStockPos("DB1", false).Rows[0]["QualityPos"]);

            // The indexes follow call order: 0 Add, 1 AddByIunitWork, 2 Delete, 3 UpdateQuality, 4
            // UpdateBroken, 5 and 6 listings, and 7 the source-house position query.
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "DB1", "P1", "衬衫", "件", "L", 3, 1 }, r[0].Parameters.Take(7).Select(p => p.Value));
            Assert.Equal(new object[] { "DB1", "P2", "裤子", "件", "M", 1, 0 }, r[1].Parameters.Take(7).Select(p => p.Value));
            Assert.Equal(TransactionOutcome.Committed, r[1].Outcome);
            Assert.Equal(new object[] { "DB1", "P2" }, r[2].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "DB1", "P1", 4 }, r[3].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(2, r[4]["@Amount"]);
            // The position query binds the code under the lower-case name @redeployCode.
            Assert.Equal("DB1", r[7]["@redeployCode"]);
        }
    }
}
