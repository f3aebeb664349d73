using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using Selnotec.Services.Products.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    using ProductDal = Selnotec.ERP.DAL.Product.Product;

    public class ProductTests : StandInTest
    {
        public ProductTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Three products cover the add paths: a new one without an Id, with one property and two
        /// SKUs; the existing 0000049 with no SKUs; and the existing 0000050 with one SKU. Two SKUs
        /// share the empty noProperties list.
        /// </summary>
        private static ProductDTO[] Products()
        {
            var noProperties = new List<ProductPropertyValueDTO>();
            return new[]
            {
                new ProductDTO
                {
                    // ListPrice goes out as @VPrice, Price as each SKU's @XPrice, and CategoryId
                    // as the int @categoryCode.
                    Name = "衬衫", SerialId = 7, CategoryId = "12", BrandId = 3, Unit = "件", Color = "红", ListPrice = 199m, Price = 99m,
                    Properties = new List<ProductPropertyValueDTO> { new ProductPropertyValueDTO { Id = "31", PropertyId = "3", Value = "红" } },
                    SkuList = new List<SKUDTO>
                    {
                        new SKUDTO { Name = "衬衫-M", Size = "M", Properties = new List<ProductPropertyValueDTO> { new ProductPropertyValueDTO { Id = "41", PropertyId = "4", Value = "M" } } },
                        new SKUDTO { Name = "衬衫-L", Size = "L", Properties = noProperties }
                    }
                },
                new ProductDTO { Id = "0000049", SkuList = new List<SKUDTO>() },
                new ProductDTO { Id = "0000050", Color = "蓝", Price = 89m, SkuList = new List<SKUDTO> { new SKUDTO { Name = "长裤-XL", Size = "XL", Properties = noProperties } } }
            };
        }

        private void DeclareAdd(bool failSecond)
        {
            // Answers a base of 100 for product codes and 500 for SKU codes, and new codes count
            // up from these.
            Server.Procedure("ProcProductsGetSerial", "@products int, @skus int, @siteId int, @baseProductId int output, @baseSku int output",
                call => new Answer { Outputs = { ["@baseProductId"] = 100, ["@baseSku"] = 500 } });
            // Both product batches match this SKU insert fragment and report four rows.
            Server.Query("INSERT INTO Clothes(ClothesCode,ProductCode,Color,Size,XPrice,BarCode,StatusID,IsOff,ClothesName",
                call => failSecond && call.Text.Contains("@ProductCode1;") ? Answer.Fail(547, "The INSERT statement conflicted with the FOREIGN KEY constraint.") : Answer.Affected(4));
        }

        [Fact]
        public void NewProductsAndSkusGetCodesFromTheReservedRangeAndAreInsertedInOneUnit()
        {
            DeclareAdd(false);
            ProductDTO[] products = Products();

            // Site 1 and the recorder are passed with the products.
            new ProductDal().Add(products, 1, "li");

            // The one new product gets 100+1, padded to seven digits.
            Assert.Equal("0000101", products[0].Id);
            // SKU codes run from 500+1 over all products in order, padded to eight digits. The
            // first product's two SKUs take 501 and 502, and the SKU of 0000050 takes 503.
            // Existing products keep their own codes.
            Assert.Equal(new[] { "00000501", "00000502", "00000503" }, products[0].SkuList.Concat(products[2].SkuList).Select(s => s.Id));
            Request[] requests = Server.Requests.ToArray();
            // There is the reservation plus one batch per product with SKUs, and 0000049 sends
            // nothing.
            Assert.Equal(3, requests.Length);
            // The reservation asks for three products, three SKUs and site 1.
            Assert.Equal(new object[] { 3, 3, 1 }, requests[0].Parameters.Take(3).Select(p => p.Value));
            Assert.Contains("INSERT INTO New_Product_Info", requests[1].Text);
            // Parameter names carry the product index, then the SKU index, then the property
            // index: @PropertyValueID0_0_0 is the first property of the first SKU of product 0.
            // Ids go as ints, and the category goes once as @categoryCode.
            Assert.Equal(new object[] { "0000101", 7, 12, "li", "衬衫", 3, 199m, "红", 31, "00000502", "L", 99m, 41, "M" },
                new[] { "@ProductCode0", "@ProductSerialCode0", "@categoryCode", "@Recorder", "@ProductName0", "@BrandID0", "@VPrice0", "@Color0", "@PropertyValueID0_0", "@ClothesCode0_1", "@Size0_1", "@XPrice0_0", "@PropertyValueID0_0_0", "@InputValue0_0_0" }
                    .Select(n => requests[1][n]));
            // An existing product's batch inserts no product row.
            Assert.DoesNotContain("INSERT INTO Product(", requests[2].Text);
            // In its batch 0000050 is product 1, and its SKU takes the product's color and price.
            Assert.Equal(new object[] { "0000050", "00000503", "蓝", 89m, 12 }, new[] { "@ProductCode1", "@ClothesCode1_0", "@Color1_0", "@XPrice1_0", "@categoryCode" }.Select(n => requests[2][n]));
            // Both batches share one nonzero transaction that committed.
            Assert.NotEqual(0, requests[1].TransactionId);
            Assert.Equal(requests[1].TransactionId, requests[2].TransactionId);
            Assert.Equal(TransactionOutcome.Committed, requests[2].Outcome);
        }

        [Fact]
        public void AFailedProductInsertRollsBackTheProductsBeforeIt()
        {
            // Makes the second product batch fail.
            DeclareAdd(true);

            Assert.Throws<SqlException>(() => new ProductDal().Add(Products(), 1, "li"));

            // The first batch ran in the same transaction as the failing one and was rolled back
            // with it.
            Assert.Equal(TransactionOutcome.RolledBack, Server.Requests[1].Outcome);
            Assert.Equal(Server.Requests[1].TransactionId, Server.Requests[2].TransactionId);
        }

        [Fact]
        public void ProductFlagsSettingsStatusesAndDeletionGoThroughTheProcedures()
        {
            // Existence comes from the @Exists output bit.
            Server.Procedure("ProcProductCheckExists", "@ProductCode varchar(20), @Exists bit output", call => new Answer { Outputs = { ["@Exists"] = true } });
            Server.Procedure("ProcProductUpdateIsOff", "@ProductCode varchar(20), @IsOff bit", call => Answer.Affected(1));
            Server.Procedure("ProcProductUpdateIsShow", "@ProductCode varchar(20), @IsShow bit", call => Answer.Affected(1));
            Server.Procedure("ProcProductUpdateAlarmNum", "@ProductCode varchar(20), @AlarmNum int", call => Answer.Affected(1));
            Server.Procedure("ProcProductView", "@ProductCode varchar(20)", call => Answer.Rows(Data.Table("ProductCode,ProductName", Data.Row(call["@ProductCode"], "衬衫"))));
            Server.Procedure("ProcProductStatusInsert", "@StatusName nvarchar(20), @StatusID int output", call => new Answer { Outputs = { ["@StatusID"] = 9 } });
            // Delete returns the @Result output unchanged, here -1.
            Server.Procedure("ProcProductDelete", "@ProductCode varchar(20), @Result int output", call => new Answer { Outputs = { ["@Result"] = -1 } });
            Server.Procedure("ProcProductUpdateSetting", "@ProductCode varchar(20), @VPrice decimal(18,2), @Price decimal(18,2), @SPrice decimal(18,2), @IsDuanMa bit, @IsSpe bit, @Oper nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcProductBasicInfoUpdate", "@ProductCode varchar(20), @VPrice decimal(18,2), @Price decimal(18,2), @SPrice decimal(18,2), @SalesFlag smallint, @IsDuanMa bit, @IsSpe bit, @IsShow bit, @Recorder varchar(20)", call => Answer.Affected(1));

            ProductDal product = new ProductDal();
            Assert.True(product.IsExists("1000001"));
            product.UpdateIsOff("1000001", true);
            product.UpdateIsShow("1000001", false);
            product.UpdateAlarmNum("1000001", 5);
            // View hands back an open reader over the procedure's rows, which the caller disposes.
            using (SqlDataReader reader = product.View("1000001"))
            {
                Assert.True(reader.Read());
                Assert.Equal("衬衫", reader["ProductName"]);
            }
            // AddStatus returns the new id from the @StatusID output.
            Assert.Equal(9, product.AddStatus("预售"));
            Assert.Equal(-1, product.Delete("1000001"));
            // The sale price argument comes after the two flags but is sent before them, as
            // request 7 shows.
            product.UpdateSetting("1000001", 199m, 299m, true, false, 99m, "li");
            // The sales flag string 2 is sent as the short 2 in @SalesFlag.
            product.UpdateProductSalesRelated("1000001", 199m, 299m, 99m, "2", true, false, true, "li");

            Request[] requests = Server.Requests.ToArray();
            // Request 0 is the existence check, so the updates are 1 to 3, the view is 4, the
            // status insert 5 and the delete 6.
            Assert.Equal(true, requests[1]["@IsOff"]);
            Assert.Equal(false, requests[2]["@IsShow"]);
            Assert.Equal(5, requests[3]["@AlarmNum"]);
            Assert.Equal("预售", requests[5]["@StatusName"]);
            Assert.Equal(new object[] { "1000001", 199m, 299m, 99m, true, false, "li" }, requests[7].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "1000001", 199m, 299m, 99m, (short)2, true, false, true, "li" }, requests[8].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void AppraisalsArePagedExportedDealtWithAndAddedReturningTheNewId()
        {
            // total is read each time the paging procedure answers, so changing it between calls
            // changes @Records.
            int total = 21;
            Server.Procedure("ProcProductAppraisePagingByCondition", "@Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output",
                call => new Answer { Tables = { Data.Table("AssessID", Data.Row(1)) }, Outputs = { ["@Records"] = total } });
            Server.Procedure("ProcProductAppraiseQueryByConditionEx", "@Condition nvarchar(2000)", call => Answer.Rows(Data.Table("AssessID", Data.Row(1), Data.Row(2))));
            Server.Procedure("w_Assess_Admin", "@AssessID int, @OperName nvarchar(20), @Type int", call => Answer.Affected(1));
            Server.Procedure("ProcW_AssessInsert", "@ProductCode varchar(20), @ClothesCode varchar(20), @ATitle nvarchar(50), @AText nvarchar(1000), @AOverall int, @AAppearance int, @ASnug int, @ASize int, @APostTime datetime, @AIsGood int, @Email varchar(50), @AssessID int output",
                call => new Answer { Outputs = { ["@AssessID"] = 321 } });

            ProductDal product = new ProductDal();
            int records, pages, evenPages;
            // 21 records at 10 per page give 3 pages, with the last page holding one record.
            DataTable page = product.PagingForProductAppraise(" and 1=1", 10, 2, out records, out pages);
            total = 20;
            // 20 records give exactly 2 pages, and records now holds 20.
            product.PagingForProductAppraise(" and 1=1", 10, 2, out records, out evenPages);
            DataTable exported = product.QueryForProductAppraise(" and 1=1");
            // Dealing with appraisal 8 sends its id, the operator and type 2.
            product.ProductAppraiseDeal(8, "li");
            DateTime posted = new DateTime(2026, 12, 3, 10, 0, 0);
            // Returns the new id from the @AssessID output.
            int id = product.PrdouctAppraiseAdd("1000001", "10000011", "好", "很好", 5, 4, 3, 2, posted, 1, "a@b.c");

            Assert.Single(page.Rows);
            Assert.Equal(new[] { 3, 2, 20 }, new[] { pages, evenPages, records });
            Assert.Equal(2, exported.Rows.Count);
            Assert.Equal(321, id);
            Request[] requests = Server.Requests.ToArray();
            // The condition, the page size and the page number come before the @Records output.
            Assert.Equal(new object[] { " and 1=1", 10, 2 }, requests[0].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(new object[] { 8, "li", 2 }, requests[3].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "1000001", "10000011", "好", "很好", 5, 4, 3, 2, posted, 1, "a@b.c" }, requests[4].Parameters.Take(11).Select(p => p.Value));
        }

        [Fact]
        public void ProductsAreListedSearchedReadAndTheirStatusAndNameTextsSent()
        {
            // Each fragment picks out one statement of the calls below.
            Server.Query("RootCode=@RootCode and DirCode=@DirCode", call => Data.One("ProductCode", "1000001"));
            Server.Query("(ProductName like @name or productcode like @name)", call => Data.One("ProductCode", "1000002"));
            // GetByCondition appends the given where text to this select.
            Server.Query("select productCode,productName,Unit from Product where BrandID=3", call => Data.One("productCode", "1000003"));
            Server.Query("select * from ProductStatus", call => Answer.Rows(Data.Table("StatusID,StatusName", Data.Row(6, "在售"))));
            // The status id is inlined into the text, and the name goes as a parameter.
            Server.Query("Update ProductStatus set StatusName=@StatusName where StatusID=5", call => Answer.Affected(1));
            Server.Query("update Product set StatusID=6 where ProductCode=@ProductCode", call => Answer.Affected(1));
            Server.Query("select IsDuanMa from Product where ProductCode=@ProductCode", call => Answer.Scalar(true));
            Server.Query("select top 1 PhotoPath from w_ProductPhotos(nolock)", call => "1000001".Equals(call["@ProductCode"]) ? Data.One("PhotoPath", "/p/1.jpg") : Answer.Rows(Data.Table("PhotoPath")));
            Server.Query("ISNULL(psi.inputvalue,'') AS inputvalue", call => Data.One("inputvalue", "腰带"));
            Server.Query("where c.productserialcode=@SerialId", call => Data.One("ClothesCode", "10000011"));
            Server.Query("(select productcode FROM product(nolock) where productserialcode=7)", call => Data.One("Percentage", 0.3m));
            Server.Query("WHERE productCode in ('1000001','1000002') order by c.ProductCode", call => Data.One("ClothesCode", "10000011"));
            Server.Query("WHERE p.ProductCode IN ('1000001','1000002')", call => Answer.Rows(Data.Table("ProductCode,SalesFlagValue", Data.Row("1000001", "2"))));
            Server.Query("if not exists(select 0 from Clothes where ProductCode=@ProductCode and IsOff=0)", call => Answer.Affected(1));

            ProductDal product = new ProductDal();
            Assert.Equal("1000001", product.ListByDirCode("A", "1").Rows[0][0]);
            Assert.Equal("1000002", product.Search("衬衫").Rows[0][0]);
            Assert.Equal("1000003", product.GetByCondition("where BrandID=3").Rows[0][0]);
            Assert.Equal("在售", product.ListStatus().Tables[0].Rows[0]["StatusName"]);
            // Single quotes are stripped from the new name before it is sent.
            product.RenameStatus(5, "新'品");
            // A name made of only a quote is empty after stripping and sends nothing, so
            // UpdateStatus is request 5.
            product.RenameStatus(5, "'");
            product.UpdateStatus("1000001", 6);
            // IsDuanMa reads the scalar bit.
            Assert.True(product.IsDuanMa("1000001"));
            using (Data.UnitOfWork())
            {
                Assert.Equal("/p/1.jpg", product.getProductPhotoPath("1000001"));
                // A product with no photo row gives an empty string.
                Assert.Equal("", product.getProductPhotoPath("1000009"));
                Assert.Equal("腰带", product.GetProductAcc("10000011"));
                Assert.Equal("10000011", product.GetClothesInfoBySerialId(7).Tables[0].Rows[0][0]);
                // The serial's proportions come through a subquery on its products, with serial 7
                // inlined.
                Assert.Equal(0.3m, product.GetSizeProportionBySerialId(7).Tables[0].Rows[0][0]);
            }
            // The codes arrive already quoted and are inlined as given.
            Assert.Equal("10000011", product.GetProductInfoByProductCodes("'1000001','1000002'").Tables[0].Rows[0][0]);
            // Here the method quotes each code itself.
            Assert.Equal("2", product.GetProductsByProductCodes(new[] { "1000001", "1000002" }).Tables[0].Rows[0]["SalesFlagValue"]);
            // The one-argument UpdateIsOff runs the statement guarded by a check that no SKU of
            // the product still has IsOff=0, and it reports true here.
            Assert.True(product.UpdateIsOff("1000001"));

            Request[] requests = Server.Requests.ToArray();
            // There are fifteen requests because the empty rename sent none.
            Assert.Equal(15, requests.Length);
            Assert.Equal(new object[] { "A", "1" }, requests[0].Parameters.Select(p => p.Value));
            // The search term is wrapped in % for the like match on name and code.
            Assert.Equal("%衬衫%", requests[1]["@name"]);
            // The stored name has lost its quote.
            Assert.Equal("新品", requests[4]["@StatusName"]);
            Assert.Equal("1000001", requests[5]["@ProductCode"]);
            Assert.Equal(new object[] { "1000001", "1000009", "10000011", 7 }, new[] { requests[7]["@ProductCode"], requests[8]["@ProductCode"], requests[9]["@ClothesCode"], requests[10]["@SerialId"] });
            Assert.Equal("1000001", requests[14]["@ProductCode"]);
        }

        [Fact]
        public void TheCostPriceOfAProductIsItsSupplyPriceAndOfAnSkuItsPurchasePriceFallingBackToTheProducts()
        {
            // For the SKU purchase price, 10000011 answers 45.678, 10000013 answers -5, and any
            // other SKU fails with divide by zero.
            Server.Query("from Purchase p,PurchaseDetail d", call =>
            {
                switch ((string)call["@ProductCode"])
                {
                    case "10000011": return Answer.Scalar(45.678m);
                    case "10000013": return Answer.Scalar(-5m);
                    default: return Answer.Fail(8134, "Divide by zero error encountered.");
                }
            });
            // Only 1000001 has a supply price, 30.004, and other codes get no rows.
            Server.Query("from SupplierProduct", call => "1000001".Equals(call["@ProductCode"]) ? Answer.Scalar(30.004m) : Answer.Rows(Data.Table("Price")));

            ProductDal product = new ProductDal();
            // A product code reads its supply price, and a SKU code tries its purchase price
            // first.
            decimal[] prices = { product.GetCostPrice("1000001"), product.GetCostPrice("10000011"), product.GetCostPrice("10000012"), product.GetCostPrice("10000013"), product.GetSupplyPrice("1000009") };

            // Prices are rounded to two places: 30.004 gives 30 and 45.678 gives 45.68. The
            // failing 10000012 falls back to its product's supply price, 30. The -5 becomes 0
            // without a fallback, and a missing supply price gives 0.
            Assert.Equal(new[] { 30m, 45.68m, 30m, 0m, 0m }, prices);
            // The fallback product code is the SKU code without its last digit, so 10000012
            // becomes 1000001.
            Assert.Equal(new object[] { "1000001", "10000011", "10000012", "1000001", "10000013", "1000009" }, Server.Requests.Select(r => r["@ProductCode"]));
        }

        [Fact]
        public void SkuStatusesAndTheirShelfLogsAreWrittenInOneTransactionAndRolledBackTogether()
        {
            // The SKU update is matched by its online time expression, and the SKU code bad fails
            // with user error 50000.
            Server.Query("OnlineTime='1900-01-01 00:00:00.000' then getdate()", call => "bad".Equals(call["@ClothesCode"]) ? Answer.Fail(50000, "locked") : Answer.Affected(1));
            Server.Query("INSERT INTO ProductOperationLog(ProductCode,ClothesCode,OperType,Recorder,Desp)", call => Answer.Affected(1));
            Server.Query("if not exists(select 0 from Clothes where ProductCode=@ProductCode and IsOff=0)", call => Answer.Affected(1));

            ProductDal product = new ProductDal();
            // Each SKU gets an update, and a log row only when IsOff differs from CurOff. The
            // first SKU here logs and the second does not.
            product.UpdateProductStatus(new[]
            {
                new ProductUpdateDto { ProductId = "1000001", Sku = "10000011", IsOff = true, CurOff = false, StatusId = 6, Remark = "下架" },
                new ProductUpdateDto { ProductId = "1000001", Sku = "10000012", IsOff = false, CurOff = false, StatusId = 2 }
            }, "li");
            // The first SKU is put back on and logged. The second, whose IsOff is unchanged, fails
            // on its update.
            Assert.Throws<SqlException>(() => product.UpdateProductStatus(new[]
            {
                new ProductUpdateDto { ProductId = "1000002", Sku = "10000021", IsOff = false, CurOff = true, StatusId = 6 },
                new ProductUpdateDto { ProductId = "1000002", Sku = "bad", IsOff = true, CurOff = true, StatusId = 6 }
            }, "li"));
            // Runs the guarded off-shelf statement for each product code.
            product.UpdateProductIsOff(new[] { "1000001", "1000002" });

            Request[] requests = Server.Requests.ToArray();
            // Three committed requests come first, then three that roll back, then two product
            // statements.
            Assert.Equal(8, requests.Length);
            // IsOff and StatusId are inlined into the update text.
            Assert.Contains("set IsOff=1, StatusId=6", requests[0].Text);
            // Taking a SKU off logs operation type 0, with the remark as the description.
            Assert.Equal(new object[] { "1000001", "10000011", 0, "li", "下架" }, requests[1].Parameters.Select(p => p.Value));
            Assert.Contains("set IsOff=0, StatusId=2", requests[2].Text);
            Assert.True(requests.Take(3).All(r => r.TransactionId == requests[0].TransactionId && r.Outcome == TransactionOutcome.Committed));
            // Putting a SKU back on logs operation type 1.
            Assert.Equal(1, requests[4]["@OperType"]);
            // The failed update rolls back the earlier update and log of the same call.
            Assert.True(requests.Skip(3).Take(3).All(r => r.TransactionId == requests[3].TransactionId && r.Outcome == TransactionOutcome.RolledBack));
            Assert.Equal(new object[] { "1000001", "1000002" }, requests.Skip(6).Select(r => r["@ProductCode"]));
            // Both product statements share one nonzero committed transaction.
            Assert.True(requests.Skip(6).All(r => r.TransactionId == requests[6].TransactionId && r.TransactionId != 0 && r.Outcome == TransactionOutcome.Committed));
        }

        [Fact]
        public void NameColorAndSizeEditsGiveBackTheOldValueAndEditsAndAnImportEachRunInOneUnit()
        {
            // Each edit procedure hands the previous value back through an output, which the
            // method returns.
            Server.Procedure("ProcProductUpdateName", "@id varchar(20), @name nvarchar(100), @ProductName nvarchar(100) output", call => new Answer { Outputs = { ["@ProductName"] = "旧名" } });
            Server.Procedure("ProcProductUpdateColor", "@id varchar(20), @color nvarchar(50), @Recorder nvarchar(20), @colorOrg nvarchar(100) output", call => new Answer { Outputs = { ["@colorOrg"] = "红" } });
            Server.Procedure("ProcClothesUpdateSize", "@id varchar(20), @size nvarchar(50), @Recorder nvarchar(20), @sizeOrg nvarchar(100) output", call => new Answer { Outputs = { ["@sizeOrg"] = "M" } });
            Server.Query("INSERT INTO ProductOperationLog(ProductCode,ClothesCode,OperType,Recorder,Desp)", call => Answer.Affected(1));
            Server.Query("IF NOT EXISTS(SELECT 0 FROM ProductSizeProportion", call => Answer.Affected(1));
            Server.Procedure("ProcTablesCreateForImport", "", call => Answer.Empty);
            Server.Procedure("ProcDataInsertForImportProducts", "@BrandName nvarchar(50), @CategoryCode nvarchar(10), @SerialName nvarchar(50), @ProductCode nvarchar(20), @SKU nvarchar(20), @DevelopId nvarchar(50), @Color nvarchar(20), @BarCode nvarchar(20), @Size nvarchar(20), @Unit nvarchar(10), @VPrice nvarchar(20), @Price nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcImportProducts", "@Creater nvarchar(20), @Rtn nvarchar(20) output", call => new Answer { Outputs = { ["@Rtn"] = "导入1条" } });

            ProductDal product = new ProductDal();
            string[] old;
            // The five edits share the unit's transaction and commit because Complete is called
            // before disposal.
            using (IUnitOfWork work = Data.UnitOfWork())
            {
                old = new[] { product.UpdateProductName("1000001", "新名"), product.UpdateProductColor("1000001", "蓝", "li"), product.UpdateProductSize("10000011", "L", "li") };
                product.InsertProductOperationLog("1000001", "10000011", 3, "li", "改色");
                // The percentage goes as the decimal 0.25.
                product.UpdateSizeProportion("10000011", "1000001", 0.25m, "li");
                work.Complete();
            }
            string imported;
            // A second unit runs the import: it creates the import tables, stages one row, then
            // imports.
            using (IUnitOfWork work = Data.UnitOfWork())
            {
                product.CreateTablesForImport();
                // Every staged value, prices included, is passed as a string.
                product.AddProductsFromExcel("自有", "12", "春装", "1000001", "10000011", "D01", "红", "6901", "M", "件", "199", "99");
                // Returns the @Rtn output text.
                imported = product.ImportProducts("li");
                work.Complete();
            }

            Assert.Equal(new[] { "旧名", "红", "M" }, old);
            Assert.Equal("导入1条", imported);
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "1000001", "新名" }, requests[0].Parameters.Take(2).Select(p => p.Value));
            Assert.Equal(new object[] { "1000001", "蓝", "li" }, requests[1].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(new object[] { "10000011", "L", "li" }, requests[2].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(new object[] { "1000001", "10000011", 3, "li", "改色" }, requests[3].Parameters.Select(p => p.Value));
            // The size proportion statement gets the SKU, the product, the percentage and the
            // recorder as parameters.
            Assert.Equal(new object[] { "10000011", "1000001", 0.25m, "li" }, new[] { "@ClothesCode", "@ProductCode", "@Percentage", "@Recorder" }.Select(n => requests[4][n]));
            Assert.Equal(new[] { "ProcTablesCreateForImport", "ProcDataInsertForImportProducts", "ProcImportProducts" }, requests.Skip(5).Select(r => r.Text));
            // Staged values map by name: the brand to @BrandName, the SKU to @SKU and the sale
            // price to @Price.
            Assert.Equal(new object[] { "自有", "10000011", "99" }, new[] { "@BrandName", "@SKU", "@Price" }.Select(n => requests[6][n]));
            Assert.True(requests.Take(5).All(r => r.TransactionId == requests[0].TransactionId && r.Outcome == TransactionOutcome.Committed));
            // The import used its own transaction, separate from the edits, and it committed too.
            Assert.True(requests.Skip(5).All(r => r.TransactionId == requests[5].TransactionId && r.TransactionId != requests[0].TransactionId && r.Outcome == TransactionOutcome.Committed));
        }

        [Fact]
        public void SalesReportsPivotTheGivenDaysAndFilterByCodeNameAndNewUsers()
        {
            // Matched by the select that joins the pivoted amounts to their totals.
            Server.Query("SELECT v1.*, v2.amountTotal 总销量 FROM", call => Answer.Rows(Data.Table("产品编码,总销量", Data.Row("1000001", 12m))));
            // Matched by the user count select that joins the totals and the user sums.
            Server.Query("SELECT v1.*, v2.userCntAll 汇总,v3.userCntSum 总用户数 FROM", call => Answer.Rows(Data.Table("产品编码,总用户数", Data.Row("1000001", 4))));
            DateTime first = new DateTime(2026, 12, 1), second = new DateTime(2026, 12, 2);

            ProductDal product = new ProductDal();
            // Each given day becomes a bracketed pivot column named in yyyy-MM-dd form.
            DataTable amounts = product.GetProductSalesAmountUsersInfo("1000001", "", new[] { first, second });
            DataTable users = product.GetProductUsersInfo("", "衬衫", new[] { first, second });
            // Passes a null code and name, and only one day.
            product.GetProductNewUsersInfo(null, null, new[] { second });

            Assert.Equal(12m, amounts.Rows[0]["总销量"]);
            Assert.Equal(4, users.Rows[0]["总用户数"]);
            Request[] requests = Server.Requests.ToArray();
            // Each day column is max(isnull(day,0)), so a day with no sales shows 0, and the
            // pivot's IN list names the same columns.
            Assert.Contains("max(isnull([2026-12-01],0)) as [2026-12-01],max(isnull([2026-12-02],0)) as [2026-12-02]", requests[0].Text);
            Assert.Contains("([2026-12-01],[2026-12-02])) AS pvt", requests[0].Text);
            Assert.Contains("IN ([2026-12-02]))AS pvt", requests[2].Text);
            // Only the new-users report adds the IsNew=1 filter.
            Assert.DoesNotContain("and IsNew=1", requests[1].Text);
            Assert.Contains("and IsNew=1", requests[2].Text);
            // The first and last days bound the range, and a given code is sent as is.
            Assert.Equal(new object[] { first, second, "1000001", "%%" }, requests[0].Parameters.Select(p => p.Value));
            // An empty code becomes %%, and the name is wrapped in %.
            Assert.Equal(new object[] { "%%", "%衬衫%" }, requests[1].Parameters.Skip(2).Select(p => p.Value));
            // A single day is both the start and the end, and the nulls become %%.
            Assert.Equal(new object[] { second, second, "%%", "%%" }, requests[2].Parameters.Select(p => p.Value));
        }
    }
}
