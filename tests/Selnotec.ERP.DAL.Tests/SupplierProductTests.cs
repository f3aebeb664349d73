/*
 * Checks SupplierProduct: insert, delete, update and the lookup procedures, reading the latest
 * unit price from an output parameter, and the highest tax rate of a supplier. The second test
 * checks two things. A primary key violation on insert becomes a plain Exception with its own
 * message, and a null maximum tax rate reads as 0.
 */
using System;
using System.Linq;
using SqlServerStandIn;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests
{
    public class SupplierProductTests : StandInTest
    {
        public SupplierProductTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void WritesAndReadsSupplierProducts()
        {
            Server.Procedure("ProcSupplierProductInsert", "@SupplierID int, @ProductCode nvarchar(20), @UnitPrice decimal(18,2), @TaxRate int", Answer.Affected(1));
            Server.Procedure("ProcSupplierProductDelete", "@SupplierID int, @ProductCode nvarchar(20)", Answer.Affected(0));
            Server.Procedure("ProcSupplierProductUpdate", "@SupplierID int, @ProductCode nvarchar(20), @UnitPrice decimal(18,2), @TaxRate int", Answer.Affected(1));
            Server.Procedure("ProcSupplierSelectByProductCode", "@ProductCode nvarchar(20)", Rows("SupplierID", Data.Row(7)));
            Server.Procedure("ProcView_SupplierClothesSelect", "@SupplierID int", Rows("ProductCode", Data.Row("P1")));
            Server.Procedure("ProcView_SupplierClothesStorageSelect", "@SupplierID int, @HouseCode nvarchar(20)", Rows("ProductCode", Data.Row("P2")));
            Server.Procedure("ProcSupplierProductGetUnitPrice", "@ProductCode nvarchar(20), @UnitPrice decimal(18,2) output", new Answer { Outputs = { ["@UnitPrice"] = 9.5m } });
            Server.Procedure("ProcSupplierProductGetProduct", "@SupplierID int", Rows("ProductCode", Data.Row("P3")));
            Server.Query("select max(TaxRate) from SupplierProduct where SupplierId=7", Answer.Scalar(17));

            var dal = new SupplierProduct();
            // The price 12.345 reaches the procedure as 12.35, two decimal places to match
            // decimal(18,2).
            dal.Add(7, "P1", 12.345m, 17);
            // The delete procedure reports no affected rows, so Delete returns false.
            Assert.False(dal.Delete(7, "P1"));
            dal.Edit(7, "P1", 10m, 13);
            Assert.Equal(7, dal.ListSuppliersByProductCode("P1").Tables[0].Rows[0]["SupplierID"]);
            Assert.Equal("P1", dal.ListPurchaseProducts(7).First());
            Assert.Equal("P2", dal.GetStorageBySupplier("H1", 7).First());
            // GetLatelyUnitPrice returns the @UnitPrice output value, not a result set.
            Assert.Equal(9.5m, dal.GetLatelyUnitPrice("P1"));
            Assert.Equal("P3", dal.GetProductBySupplier(7).First());
            Assert.Equal(17, dal.GetMaxTaxRate(7));

            // Only procedure calls are kept, which leaves out the tax-rate query.
            var r = Server.Requests.Where(q => q.IsProcedure).ToList();
            Assert.Equal(12.35m, r.Single(q => q.Text == "ProcSupplierProductInsert")["@UnitPrice"]);
            Assert.Equal("P1", r.Single(q => q.Text == "ProcSupplierProductDelete")["@ProductCode"]);
            Assert.Equal(13, r.Single(q => q.Text == "ProcSupplierProductUpdate")["@TaxRate"]);
            var storage = r.Single(q => q.Text == "ProcView_SupplierClothesStorageSelect");
            Assert.Equal(7, storage["@SupplierID"]);
            Assert.Equal("H1", storage["@HouseCode"]);
        }

        [Fact]
        public void MapsDuplicatePairAndNullMaxTaxRate()
        {
            // Error 2627 is SQL Server's primary key violation.
            Server.Procedure("ProcSupplierProductInsert", "@SupplierID int, @ProductCode nvarchar(20), @UnitPrice decimal(18,2), @TaxRate int",
                Answer.Fail(2627, "Violation of PRIMARY KEY constraint 'PK_SupplierProduct'."));
            Server.Query("select max(TaxRate) from SupplierProduct where SupplierId=8", Answer.Scalar(DBNull.Value));

            var dal = new SupplierProduct();
            // Add throws a base Exception whose message holds a fixed text of its own, not the SQL
            // error text.
            var ex = Assert.Throws<Exception>(() => dal.Add(8, "P1", 1m, 17));
            Assert.Contains("重复提交", ex.Message);
            // Max over no rows gives DBNull, which GetMaxTaxRate returns as 0.
            Assert.Equal(0, dal.GetMaxTaxRate(8));
        }
    }
}
