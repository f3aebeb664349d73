using System;
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Product;
using Selnotec.ERP.Model.Product;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class BrandTests : StandInTest
    {
        public BrandTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// A fixed timestamp shared by the answer rows and the assertions, so that RecordTime
        /// compares exactly.
        /// </summary>
        private static readonly DateTime Recorded = new DateTime(2026, 12, 1);

        /// <summary>
        /// Column order must match the values passed to Data.Row in each row, because cells are
        /// given by position.
        /// </summary>
        private static DataTable Brands(params object[][] rows)
        {
            return Data.Table("BrandID,Brand,DeductionRate,RecordTime,PointRate,VIPDiscount,SVIPDiscount", rows);
        }

        [Fact]
        public void ABrandIsCreatedWithItsParametersInOneUnitThenModifiedCheckedAndRead()
        {
            // A count of zero makes Exist report the name as free.
            Server.Query("Select Count(*) From Brand Where Brand=@BrandName", call => Answer.Scalar(0));
            // The insert answers with the new identity 15; Create stores it in info.Id, which the
            // assertion on 15 checks and which the parameter insert reuses.
            Server.Query("Insert Into Brand (Brand,DeductionRate,RecordTime,PointRate,VIPDiscount,SVIPDiscount)", call => Answer.Scalar(15m));
            Server.Query("Insert Into BrandParameters", call => Answer.Affected(1));
            Server.Query("Update Brand Set Brand=@NewBrand", call => Answer.Affected(1));
            Server.Query("Select * from Brand", call => Answer.Rows(Brands(Data.Row(1, "自有", 0.5m, Recorded, 1m, 0.9m, 0.8m), Data.Row(15, "新品牌", 0.85m, Recorded, 2m, 0.95m, 0.9m))));
            Server.Query("Select * From Brand Where BrandId=15", call => Answer.Rows(Brands(Data.Row(15, "新品牌", 0.85m, Recorded, 2m, 0.95m, 0.9m))));

            Brand brand = new Brand();
            BrandInfo info = new BrandInfo { Name = "新品牌", DeductionRate = 0.85m, PointRate = 2m, VipDiscount = 0.95m, SVipDiscount = 0.9m };
            Assert.False(brand.Exist("新品牌"));
            // Create and InsertBrandParameters share this unit's transaction, and Complete commits
            // it; the assertions on requests 1 and 2 check the shared nonzero TransactionId and
            // the Committed outcome.
            using (IUnitOfWork work = Data.UnitOfWork())
            {
                brand.Create(info);
                brand.InsertBrandParameters(info, "li");
                work.Complete();
            }
            info.Name = "新品牌2";
            brand.Modify(info);
            var all = brand.GetAll();
            BrandInfo byId = brand.GetBrandById(15);
            bool unchanged, changed;
            // Each comparison reads brand 15 through the stubbed select and compares it field by
            // field: the first passes identical values, so it gives false; the second changes
            // VipDiscount from 0.95 to 0.9, so it gives true.
            using (Data.UnitOfWork())
            {
                unchanged = brand.RateOrDiscountChanged(new BrandInfo { Id = 15, DeductionRate = 0.85m, PointRate = 2m, VipDiscount = 0.95m, SVipDiscount = 0.9m });
                changed = brand.RateOrDiscountChanged(new BrandInfo { Id = 15, DeductionRate = 0.85m, PointRate = 2m, VipDiscount = 0.9m, SVipDiscount = 0.9m });
            }

            Assert.Equal(15, info.Id);
            Assert.Equal(new[] { "自有", "新品牌" }, all.Select(b => b.Name));
            Assert.Equal(new object[] { 15, "新品牌", 0.85m, Recorded, 2m, 0.95m, 0.9m }, new object[] { byId.Id, byId.Name, byId.DeductionRate, byId.RecordTime, byId.PointRate, byId.VipDiscount, byId.SVipDiscount });
            Assert.False(unchanged);
            Assert.True(changed);
            // The requests in order are the existence check, the brand insert, the parameter
            // insert and the update.
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("新品牌", requests[0]["@BrandName"]);
            Assert.Equal(new object[] { "新品牌", 0.85m, 2m, 0.95m, 0.9m }, requests[1].Parameters.Select(p => p.Value));
            // The parameter row carries the new id 15 first and the operator name last.
            Assert.Equal(new object[] { 15, 0.85m, 2m, 0.95m, 0.9m, "li" }, requests[2].Parameters.Select(p => p.Value));
            Assert.NotEqual(0, requests[1].TransactionId);
            Assert.Equal(requests[1].TransactionId, requests[2].TransactionId);
            Assert.Equal(TransactionOutcome.Committed, requests[2].Outcome);
            Assert.Equal(new object[] { "新品牌2", 0.85m, 2m, 15, 0.95m, 0.9m }, new[] { "@NewBrand", "@NewDeductionRate", "@NewPointRate", "@BrandID", "@VIPDiscount", "@SVIPDiscount" }.Select(n => requests[3][n]));

            // Modify reads the current values from the same info object, so the changed deduction
            // rate reaches the next update.
            info.DeductionRate = 1m;
            brand.Modify(info);
            Assert.Equal(1m, Server.Requests.Last()["@NewDeductionRate"]);
        }

        [Fact]
        public void MissingRatesReadAsOneAndAnUnknownIdGivesNull()
        {
            Server.Query("Select * From Brand Where BrandId=3", call => Answer.Rows(Brands(Data.Row(3, "旧品牌", null, Recorded, null, null, null))));
            // A table with no rows makes GetBrandById return null.
            Server.Query("Select * From Brand Where BrandId=4", call => Answer.Rows(Data.Table("BrandID")));

            BrandInfo brand = new Brand().GetBrandById(3);

            Assert.Equal(new[] { 1m, 1m, 1m, 1m }, new[] { brand.DeductionRate, brand.PointRate, brand.VipDiscount, brand.SVipDiscount });
            Assert.Null(new Brand().GetBrandById(4));
        }
    }
}
