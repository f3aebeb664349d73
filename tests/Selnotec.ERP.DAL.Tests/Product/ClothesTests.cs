using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Product;
using Selnotec.Services.Products.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class ClothesTests : StandInTest
    {
        public ClothesTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// The shared signature of the three condition-paging procedures takes the condition text,
        /// page size and page number, and returns the record and page counts as output parameters.
        /// </summary>
        private const string Paging = "@Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output, @Pages int output";

        /// <summary>
        /// Answers with a one-row result holding the code, plus the two paging outputs; the test
        /// joins these as "code:records:pages", so Page("10000011", 31, 4) yields "10000011:31:4".
        /// </summary>
        private static Answer Page(string code, int records, int pages)
        {
            return new Answer { Tables = { Data.Table("ClothesCode", Data.Row(code)) }, Outputs = { ["@Records"] = records, ["@Pages"] = pages } };
        }

        [Fact]
        public void AnSkuIsAddedCheckedViewedListedAndPagedThroughTheProcedures()
        {
            // The declared parameter order is the order in which the assertion on request 0
            // expects Add's twelve arguments.
            Server.Procedure("ProcClothesInsert", "@ClothesCode varchar(20), @ProductCode varchar(20), @Material nvarchar(50), @Color nvarchar(20), @Size nvarchar(20), @Sex nvarchar(10), @Tech nvarchar(50), @Style nvarchar(50), @Spec nvarchar(50), @XPrice decimal(18,2), @StatusID int, @IsOff bit", call => Answer.Affected(1));
            // The procedure reports existence only through the @Exists output, so IsExists must
            // read that output to return true.
            Server.Procedure("ProcClothesCheckExists", "@ClothesCode varchar(20), @Exists bit output", call => new Answer { Outputs = { ["@Exists"] = true } });
            // Echoes the requested code back into the row, so the reader shows which code reached
            // the procedure.
            Server.Procedure("ProcClothesView", "@ClothesCode varchar(20), @IsInc bit", call => Answer.Rows(Data.Table("ClothesCode,Size", Data.Row(call["@ClothesCode"], "M"))));
            Server.Procedure("ProcClothesSelectSizeByProductCode", "@ProductCode varchar(20)", call => Answer.Rows(Data.Table("Size", Data.Row("M"), Data.Row("L"))));
            Server.Procedure("ProcClothesSelectByProductCodeWithStock", "@ProductCode varchar(20)", call => Answer.Rows(Data.Table("Size,Stock", Data.Row("M", 5))));
            Server.Procedure("ProcClothesPagingAllByDirCode", "@DirCode varchar(10), @PageSize int, @PageNo int, @Records int output, @Pages int output", call => Page("10000011", 31, 4));
            // An empty signature means ListAlarm sends no parameters; this is why the assertion on
            // product codes skips request 5.
            Server.Procedure("ProcClothesListAlarm", "", call => Data.One("ClothesCode", "10000012"));
            Server.Procedure("ProcClothesPagingByCondition", Paging, call => Page("10000013", 5, 1));
            Server.Procedure("ProcClothesSelfPagingByCondition", Paging, call => Page("10000014", 6, 2));
            Server.Procedure("ProcClothesSelfPagingByWebCondition", Paging, call => Page("10000015", 7, 3));
            Server.Procedure("ProcSizeSelectBySerialId", "@SerialId int", call => Data.One("Size", "S"));
            Server.Procedure("ProcSizeSelectByProductId", "@ProductId varchar(20)", call => Data.One("Size", "XL"));

            Clothes clothes = new Clothes();
            clothes.Add("10000011", "1000001", "棉", "红", "M", "女", "印花", "修身", "标准", 99.5m, 6, true);
            Assert.True(clothes.IsExists("10000011"));
            using (SqlDataReader reader = clothes.View("10000011", true))
            {
                Assert.True(reader.Read());
                Assert.Equal("M", reader["Size"]);
            }
            Assert.Equal(2, clothes.GetAllSize("1000001").Tables[0].Rows.Count);
            Assert.Equal(5, clothes.GetAllSizeWithStock("1000001").Tables[0].Rows[0]["Stock"]);
            Assert.Equal("10000012", clothes.ListAlarm().Tables[0].Rows[0][0]);
            Assert.Equal("S", clothes.GetSizeBySerialId(7).Tables[0].Rows[0][0]);
            Assert.Equal("XL", clothes.GetSizeByProductId("1000001").Tables[0].Rows[0][0]);
            int records, pages;
            // Each call's first cell and out values are joined in call order, which makes the four
            // pages comparable with one assertion.
            var paged = new[]
            {
                clothes.PagingAllByDirCode("A1", 10, 1, out records, out pages).Tables[0].Rows[0][0] + ":" + records + ":" + pages,
                clothes.PagingByCondition(" and IsOff=0", 10, 2, out records, out pages).Tables[0].Rows[0][0] + ":" + records + ":" + pages,
                clothes.PagingSelfSuitByCondition(" and 1=1", 5, 1, out records, out pages).Tables[0].Rows[0][0] + ":" + records + ":" + pages,
                clothes.PagingSelfSuitByWebCondition(" and 2=2", 3, 1, out records, out pages).Tables[0].Rows[0][0] + ":" + records + ":" + pages
            };

            Assert.Equal(new[] { "10000011:31:4", "10000013:5:1", "10000014:6:2", "10000015:7:3" }, paged);
            // The indexes follow the calls: 0 Add, 1 IsExists, 2 View, 3 and 4 the two size
            // lookups, 5 ListAlarm, 6 and 7 the size queries, 8 to 11 the four paging calls.
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "10000011", "1000001", "棉", "红", "M", "女", "印花", "修身", "标准", 99.5m, 6, true }, requests[0].Parameters.Select(p => p.Value));
            Assert.Equal("10000011", requests[1]["@ClothesCode"]);
            Assert.Equal(true, requests[2]["@IsInc"]);
            Assert.Equal(new object[] { "1000001", "1000001", 7, "1000001" }, new[] { requests[3]["@ProductCode"], requests[4]["@ProductCode"], requests[6]["@SerialId"], requests[7]["@ProductId"] });
            Assert.Equal(new object[] { "A1", 10, 1 }, requests[8].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(new object[] { " and IsOff=0", 10, 2 }, requests[9].Parameters.Take(3).Select(p => p.Value));
            // Condition fragments reach the procedures exactly as passed, including their leading
            // " and".
            Assert.Equal(new object[] { " and 1=1", " and 2=2" }, new[] { requests[10]["@Condition"], requests[11]["@Condition"] });
        }

        [Fact]
        public void StatusShelfShowPlanAndTimesOfAnSkuAreUpdated()
        {
            Server.Query("update Clothes set StatusID=3 where ClothesCode=@ClothesCode", call => Answer.Affected(1));
            // UpdatePurchasePlan is matched on statement text that already contains the count,
            // while the assertion below still expects @ClothesCode on this request.
            Server.Query("Update Clothes set PurchaseNum=20,PurchaseTime='", call => Answer.Affected(1));
            Server.Query("Update Clothes set PurchaseNum=@PurchaseNum,PurchaseTime=@PurchaseTime where ClothesCode=@ClothesCode", call => Answer.Affected(1));
            // Setting IsOff to false also stamps OnlineTime in the same batch, so one request
            // covers both statements.
            Server.Query("UPDATE Clothes SET IsOff=0 WHERE ClothesCode=@ClothesCode update Clothes set OnlineTime=getdate()", call => Answer.Affected(1));
            Server.Query("UPDATE Clothes SET isShow=1 WHERE ClothesCode=@ClothesCode", call => Answer.Affected(1));
            // The three-argument UpdateStatus sets IsOff=1 and the status together in one
            // statement.
            Server.Query("update Clothes set IsOff=1,StatusId=6,OnlineTime=", call => Answer.Affected(1));
            // Both time stubs are registered because the boolean passed to UpdateLatestIsOnOffTime
            // picks which column is stamped.
            Server.Query("UPDATE Clothes SET LatestIsOffTime = GETDATE() WHERE ClothesCode =@ClothesCode", call => Answer.Affected(1));
            Server.Query("UPDATE Clothes SET LatestIsOnTime = GETDATE() WHERE ClothesCode =@ClothesCode", call => Answer.Affected(1));
            DataTable plan = Data.Table("ClothesCode,PurchaseNum,PurchaseTime", Data.Row("10000011", 5, "2026-12-01"), Data.Row("10000012", 6, "2026-12-02"));
            // AcceptChanges marks both rows unchanged, so the edit on the next line leaves only
            // the second row modified; the single request at index 2 shows that only changed rows
            // are written.
            plan.AcceptChanges();
            plan.Rows[1]["PurchaseNum"] = 9;

            Clothes clothes = new Clothes();
            clothes.UpdateStatus("10000011", 3);
            clothes.UpdatePurchasePlan("10000011", 20, new DateTime(2026, 12, 5));
            clothes.UpdatePurchasePlanDataTable(plan);
            clothes.UpdateIsOff("10000011", false);
            clothes.UpdateIsShow("10000011", true);
            clothes.UpdateStatus("10000011", true, 6);
            clothes.UpdateLatestIsOnOffTime("10000011", true);
            // A null code is sent as an empty string, as the assertion on request 7 checks.
            clothes.UpdateLatestIsOnOffTime(null, false);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(8, requests.Length);
            // Every update except the table-driven one at index 2 must target the code passed in;
            // the eighth request is checked separately.
            Assert.All(requests.Take(7).Where((r, i) => i != 2), r => Assert.Equal("10000011", r["@ClothesCode"]));
            Assert.Equal(new object[] { "10000012", 9, "2026-12-02" }, new[] { "@ClothesCode", "@PurchaseNum", "@PurchaseTime" }.Select(n => requests[2][n]));
            Assert.Equal("", requests[7]["@ClothesCode"]);
        }

        [Fact]
        public void LookupsReadTheSkuBarcodeSpecPricesSizesPropertiesAndStock()
        {
            Server.Query("where c.productCode=p.productCode and c.barcode=@BarCode", call => Answer.Rows(Data.Table("ClothesCode,ProductCode,productName,size", Data.Row("10000011", "1000001", "衬衫", "M"))));
            Server.Query("select ProductName,Unit,Size from Clothes c,Product p", call => Answer.Rows(Data.Table("ProductName,Unit,Size", Data.Row("衬衫", "件", "M"))));
            // HadSpec splits the quoted, comma-separated list into @Code0 and @Code1; a count of 1
            // makes it return true.
            Server.Query("select count(0) from View_Clothes where IsSpe=1 and clothescode in (@Code0,@Code1)", call => Answer.Scalar(1));
            Server.Query("as finalPrice from Clothes Where ClothesCode=@ClothesCode", call => Answer.Scalar(79.5m));
            Server.Query("select ClothesCode,ProductName,Size from Product p,Clothes c where p.ProductCode=c.ProductCode and RootCode='9'", call => Data.One("ClothesCode", "90000011"));
            Server.Query("select ClothesCode,Size from Clothes where ( ProductCode=(select ProductCode from Clothes where ClothesCode=@ClothesCode)", call => Answer.Rows(Data.Table("ClothesCode,Size", Data.Row("10000011", "M"), Data.Row("10000012", "L"))));
            // An unknown code gets an empty table, and GetXPrice turns that into 0.
            Server.Query("Select XPrice from Clothes Where ClothesCode=@ClothesCode", call => "10000011".Equals(call["@ClothesCode"]) ? Answer.Scalar(99.5m) : Answer.Rows(Data.Table("XPrice")));
            // A missing property gets an empty answer, which GetPropertyValue returns as an empty
            // string; that last call runs after the request snapshot, so it is not indexed.
            Server.Query("SELECT psi.InputValue", call => (string)call["@ClothesCode"] == "10000011" ? Answer.Scalar("纯棉") : Answer.Empty);
            // Only 10000011 gets a scalar; the empty answer for any other code makes the check
            // false.
            Server.Query("WHERE p.BrandID=1 AND c.ClothesCode=@ClothesCode", call => "10000011".Equals(call["@ClothesCode"]) ? Answer.Scalar(1) : Answer.Empty);
            Server.Query("LEFT JOIN ClothesRedeployLocked crl(NOLOCK)", call => Answer.Rows(Data.Table("ClothesCode,IsLocked", Data.Row("10000011", true))));
            // GetClothesBySkus puts the codes into the statement as a quoted list rather than as
            // parameters.
            Server.Query("WHERE ClothesCode in ('10000011','10000012')", call => Answer.Rows(Data.Table("ClothesCode,总库存量", Data.Row("10000011", 8))));

            Clothes clothes = new Clothes();
            using (SqlDataReader reader = clothes.ViewByBarCode("6901234567890"))
            {
                Assert.True(reader.Read());
                Assert.Equal("衬衫", reader["productName"]);
            }
            using (SqlDataReader reader = clothes.SimpleView("10000011"))
            {
                Assert.True(reader.Read());
                Assert.Equal("件", reader["Unit"]);
            }
            Assert.True(clothes.HadSpec("'10000011','10000012'"));
            Assert.Equal(79.5m, clothes.GetFinalPrice("10000011"));
            Assert.Equal("90000011", clothes.GetMaterial().Rows[0][0]);
            Assert.Equal(new object[] { "M", "L" }, clothes.GetOrderAllowedSize("10000011").AsEnumerable().Select(r => r["Size"]));
            Assert.Equal(99.5m, clothes.GetXPrice("10000011"));
            Assert.Equal(0m, clothes.GetXPrice("99999999"));
            Assert.Equal("纯棉", clothes.GetPropertyValue("10000011", "面料"));
            Assert.True(clothes.IsSelnotecBrandInBelveNix("10000011"));
            Assert.False(clothes.IsSelnotecBrandInBelveNix("10000099"));
            Assert.Equal(true, clothes.GetSelnotecBrandInBelvenix().Tables[0].Rows[0]["IsLocked"]);
            Assert.Equal(8, clothes.GetClothesBySkus(new[] { "10000011", "10000012" }).Tables[0].Rows[0]["总库存量"]);

            // Indexes: 0 barcode, 1 SimpleView, 2 HadSpec, 3 final price, 4 material, 5 allowed
            // sizes, 6 and 7 the two XPrice calls, 8 the property lookup.
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("6901234567890", requests[0]["@BarCode"]);
            Assert.Equal(new object[] { "10000011", "10000012" }, new[] { requests[2]["@Code0"], requests[2]["@Code1"] });
            Assert.Equal(new object[] { "面料", "10000011" }, new[] { requests[8]["@PropertyName"], requests[8]["@ClothesCode"] });
            Assert.Equal("", clothes.GetPropertyValue("99999999", "面料"));
        }

        [Fact]
        public void AnSkuMapsToItsDtoWithFallbacksForMissingPricesAndPointsAndAMissingSkuIsNull()
        {
            // 10000011 has every price and point column set; 10000012 has null sprice, Points and
            // MoneyWithPointExchange; any other code gets no rows, so GetSKUById returns null.
            Server.Query("left outer join PointChangeProduct pcp on pcp.ProductCode=p.Productcode where ClothesCode=@ClothesCode", call =>
            {
                string code = (string)call["@ClothesCode"];
                return code == "10000011"
                    ? Answer.Rows(Data.Table("ClothesCode,ClothesName,ProductCode,Unit,Size,XPrice,sprice,IsDuanma,IsSpe,Points,MoneyWithPointExchange,SalesFlag,BrandId",
                        Data.Row(code, "衬衫-M", "1000001", "件", "M", 99m, 79m, true, false, 500, 20m, (short)1, 3)))
                    : code == "10000012"
                        ? Answer.Rows(Data.Table("ClothesCode,ClothesName,ProductCode,Unit,Size,XPrice,sprice,IsDuanma,IsSpe,Points,MoneyWithPointExchange,SalesFlag,BrandId",
                            Data.Row(code, "衬衫-L", "1000001", "件", "L", 99m, null, false, true, null, null, (short)0, 3)))
                        : Answer.Rows(Data.Table("ClothesCode"));
            });
            // The category query also carries @ClothesCode, and the final assertion shows it runs
            // once per found SKU and never for the missing one.
            Server.Query("from W_ProductCategorys pc", call => Answer.Rows(Data.Table("PCID,CategoryName", Data.Row(5, "新品"))));

            Clothes clothes = new Clothes();
            SKUDTO priced = clothes.GetSKUById("10000011");
            SKUDTO plain = clothes.GetSKUById("10000012");

            // FinalPrice comes from sprice (79), and the numeric SalesFlag and BrandId are
            // returned as the strings "1" and "3".
            Assert.Equal(new object[] { "10000011", "衬衫-M", "件", "M", "1000001", 79m, true, false, "1", 500, "3", 20m },
                new object[] { priced.Id, priced.Name, priced.Unit, priced.Size, priced.ProductId, priced.FinalPrice, priced.IsShortInSize, priced.IsSpecialOffer, priced.SalesFlag, priced.Points, priced.BrandId, priced.MoneyWithPointExchange });
            Assert.Equal("5:新品", priced.SalesCategories.Select(c => c.Id + ":" + c.Name).Single());
            // With sprice null, FinalPrice falls back to XPrice 99; null Points becomes 0; null
            // MoneyWithPointExchange also falls back to 99.
            Assert.Equal(new object[] { 99m, 0, 99m, true }, new object[] { plain.FinalPrice, plain.Points, plain.MoneyWithPointExchange, plain.IsSpecialOffer });
            Assert.Null(clothes.GetSKUById("99999999"));
            Assert.Equal(new object[] { "10000011", "10000011", "10000012", "10000012", "99999999" }, Server.Requests.Select(r => r["@ClothesCode"]));
        }

        [Fact]
        public void ExportsChooseSkuOrProductRowsOnlineOnlyAndKeepOnlyTheGivenCategories()
        {
            // One three-row answer serves all three export statements; the CategoryCode values 12,
            // 13 and 14 let each category filter be checked.
            Func<Call, Answer> rows = call => Answer.Rows(Data.Table("编码,CategoryCode", Data.Row("1", 12), Data.Row("2", 13), Data.Row("3", 14)));
            Server.Query("p.CategoryCode CategoryCode from Clothes c (nolock)", rows);
            Server.Query("p.CategoryCode CategoryCode from Product p (nolock)", rows);
            Server.Query("WHERE p.ProductCode IN ('1000001','1000002') ORDER BY p.ProductCode,c.ClothesCode", rows);

            Clothes clothes = new Clothes();
            // Categories 12 and 14 keep rows "1" and "3", and the CategoryCode column is removed,
            // leaving one column.
            DataTable skus = clothes.GetExportingData(true, true, new[] { "12", "14" });
            // A null category list applies no filter, so all three rows remain.
            DataTable products = clothes.GetExportingData(false, true, null);
            // Passing false for the second argument drops the IsOff=0 condition; request 2 checks
            // this.
            clothes.GetExportingData(false, false, null);
            // With the last argument false, only category 13 is kept, leaving row "2"; with true,
            // all three rows come back.
            DataTable allowed = clothes.GetExportData(new[] { "1000001", "1000002" }, new[] { "13" }, false);
            DataTable all = clothes.GetExportData(new[] { "1000001", "1000002" }, new[] { "13" }, true);

            Assert.Equal(new object[] { "1", "3" }, skus.AsEnumerable().Select(r => r[0]));
            Assert.Single(skus.Columns);
            Assert.Equal(3, products.Rows.Count);
            Assert.Equal(new object[] { "2" }, allowed.AsEnumerable().Select(r => r[0]));
            Assert.Equal(3, all.Rows.Count);
            Request[] requests = Server.Requests.ToArray();
            Assert.EndsWith("where c.IsOff=0", requests[0].Text.Trim());
            Assert.EndsWith("where p.IsOff=0", requests[1].Text.Trim());
            Assert.DoesNotContain("IsOff=0", requests[2].Text);
        }

        [Fact]
        public void LockingAndUnlockingAnOwnBrandSkuPassOnOneAndRaiseTheProceduresFailures()
        {
            // @Rs is the code without its first character, so "x1" gives 1 (success), "x-1" gives
            // -1 and "x-3" gives -3; each negative code maps to its own exception message.
            Server.Procedure("ProcSelnotecBelvenixAutoRedeployClothesLock", "@ClothesCode nvarchar(20), @LockedBy nvarchar(50), @Rs int output",
                call => new Answer { Outputs = { ["@Rs"] = int.Parse(((string)call["@ClothesCode"]).Substring(1)) } });
            // The unlock stub works the same way, so "x-2" gives -2, the unlock failure.
            Server.Procedure("ProcSelnotecBelvenixAutoRedeployClothesUnLock", "@ClothesCode nvarchar(20), @UnLockedBy nvarchar(50), @Rs int output",
                call => new Answer { Outputs = { ["@Rs"] = int.Parse(((string)call["@ClothesCode"]).Substring(1)) } });

            Clothes clothes = new Clothes();
            clothes.AutoRedeployLocked("x1", "li");
            clothes.AutoRedeployUnLocked("x1", "wang");

            Assert.Equal("商品已是锁定状态，不能重复锁定", Assert.Throws<Exception>(() => clothes.AutoRedeployLocked("x-1", "li")).Message);
            Assert.Equal("锁定日志插入失败", Assert.Throws<Exception>(() => clothes.AutoRedeployLocked("x-3", "li")).Message);
            Assert.Equal("商品解锁失败", Assert.Throws<Exception>(() => clothes.AutoRedeployUnLocked("x-2", "li")).Message);
            // Only the first two requests succeed; the lock request passes the code first and the
            // locking user second.
            Assert.Equal(new object[] { "x1", "li" }, Server.Requests[0].Parameters.Take(2).Select(p => p.Value));
            Assert.Equal("wang", Server.Requests[1]["@UnLockedBy"]);
        }
    }
}
