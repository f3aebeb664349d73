/*
 * Checks the Storage data access class against a scripted SQL Server. Each test registers
 * procedures with their parameter declarations, or text queries matched by a fragment of their
 * SQL, and gives each a canned answer. It then calls Storage and reads back Server.Requests in
 * send order. The asserts pin what each method returns from those answers (scalars, output
 * parameters, data sets, readers) and what it sends: parameter values, their order, and literal
 * SQL text built from criteria. Request indexes assume one request per call, in call order, so
 * adding or removing a call shifts every later index.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock
{
    using Selnotec.ERP.DAL.Stock;

    /// <summary>
    /// Server and its Requests are used here without being declared, so they come from the
    /// StandInTest base, which receives the fixture through the constructor; every test builds a
    /// fresh Storage and registers only the commands it calls.
    /// </summary>
    public class StorageTests : StandInTest
    {
        /// <summary>
        /// Parameter declaration shared by procedures keyed on house and product; HouseCode comes
        /// first, so methods taking (house, product) send SZ before P1, as the check on r[3] shows.
        /// </summary>
        private const string HP = "@HouseCode varchar(20), @ProductCode varchar(20)";
        private const string Paging = "@PageSize int, @PageNo int, @Records int output, @Pages int output";

        public StorageTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// Wraps one value in a one-row, one-column table for commands whose result is read from a
        /// single named column.
        /// </summary>
        private static Answer Rows(string column, object value)
        {
            return Answer.Rows(Data.Table(column, Data.Row(value)));
        }

        [Fact]
        public void PositionsLimitsAndStockFiguresGoThroughTheirProcedures()
        {
            // Declared with ProductCode before HouseCode, unlike HP, and r[0] expects P1, SZ,
            // A-01, so CreateQualityPos sends its arguments in the order it takes them and returns
            // the @Result output, here 1.
            Server.Procedure("ProcStoragePosInsert", "@ProductCode varchar(20), @HouseCode varchar(20), @Pos varchar(20), @Result int output", c => Data.Outputs("@Result", 1));
            Server.Procedure("ProcStoragePosClear", "@Pos varchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcStorageUpdateQualityPos", HP + ", @QualityPos varchar(20), @Result bit output", c => Data.Outputs("@Result", true));
            Server.Procedure("ProcStorageUpdateQualityLimit", HP + ", @LowerLimit int, @BoxCapability int, @Result bit output", c => Data.Outputs("@Result", false));
            Server.Procedure("ProcStorageUpdateBrokenPos", HP + ", @BrokenPos varchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcStorageGetQualityPos", HP, c => Answer.Scalar("A-01"));
            // No rows and no scalar come back, and GetBrokenPos is expected to turn that into an
            // empty string rather than null.
            Server.Procedure("ProcStorageGetBrokenPos", HP, c => Answer.Empty);
            Server.Procedure("ProcStorageIsOOS", "@ClothesCode varchar(20), @HouseCode varchar(20), @NeedNum int, @IsOOS bit output, @ForOrder int output", c => Data.Outputs("@IsOOS", true, "@ForOrder", 2));
            // The @OOSStatus output is 0 yet APIIsOOS is expected to return true, so its returned
            // flag is not derived from that output; status and ForOrder reach the caller only
            // through the out arguments.
            Server.Procedure("API_StorageIsOOS", "@Index int, @ClothesCode varchar(20), @HouseCode varchar(20), @NeedNum int, @OOSStatus int output, @ForOrder int output", c => Data.Outputs("@OOSStatus", 0, "@ForOrder", 9));
            Server.Procedure("ProcStorageForOrderStr", "@ProductCode varchar(20), @ForOrder varchar(20) output", c => Data.Outputs("@ForOrder", "7"));
            Server.Procedure("ProcStorageGetForOrderAndBroken", HP + ", @ForOrder int output, @Broken int output", c => Data.Outputs("@ForOrder", 5, "@Broken", 1));
            Server.Procedure("ProcStorageGetQualityAndBroken", HP + ", @Quality int output, @Broken int output", c => Data.Outputs("@Quality", 8, "@Broken", 2));
            // Two IsOOSByOrder overloads told apart by argument types: this one takes a form code,
            // suit row and suit code, the next a line id placed before the product code; both
            // answer with a scalar bool and have no outputs.
            Server.Procedure("ProcStorageIsOOSByOrder", "@housecode varchar(20), @productCode varchar(20), @formcode bigint, @suitRowNo int, @suitCode varchar(20), @amount int", c => Answer.Scalar(true));
            Server.Procedure("ProcStorageIsOOSByOrderLineId", "@housecode varchar(20), @LineId bigint, @productCode varchar(20), @amount int", c => Answer.Scalar(false));
            // DirectSendAPI returns the @isNoStock output and hands @NewWarehouseId back through
            // its out argument.
            Server.Procedure("CheckOrder_Warehouse", "@AreaId varchar(20), @Products varchar(200), @NewWarehouseId varchar(20) output, @isNoStock bit output", c => Data.Outputs("@NewWarehouseId", "BJ", "@isNoStock", true));
            // Text queries are matched by a fragment of their SQL; GetForOrder writes house and
            // product into the SQL text as literals instead of sending parameters.
            Server.Query("select Fororder from Storage", c => Answer.Scalar(4));
            // A DBNull scalar, which GetQuality is expected to report as 0.
            Server.Query("select Quality from Storage", c => Answer.Scalar(System.DBNull.Value));

            var storage = new Storage();
            Assert.Equal(1, storage.CreateQualityPos("P1", "SZ", "A-01"));
            storage.ClearQualityPos("A-01");
            Assert.True(storage.UpdateQualityPos("SZ", "P1", "A-02"));
            Assert.False(storage.UpdateQualityLimit("SZ", "P1", 3, 20));
            storage.UpdateBrokenPos("SZ", "P1", "X-01");
            Assert.Equal("A-01", storage.GetQualityPos("SZ", "P1"));
            Assert.Equal("", storage.GetBrokenPos("SZ", "P1"));
            Assert.True(storage.IsOOS("P1", "SZ", 3, out int forOrder));
            Assert.Equal(2, forOrder);
            Assert.True(storage.APIIsOOS(1, "P1", "SZ", 3, out int oosStatus, out int apiForOrder));
            Assert.Equal(new[] { 0, 9 }, new[] { oosStatus, apiForOrder });
            Assert.Equal("7", storage.ForOrderStr("P1"));
            storage.GetForOrderAndBroken("SZ", "P1", out int forOrder2, out int broken);
            storage.GetQualityAndBroken("SZ", "P1", out int quality, out int broken2);
            Assert.Equal(new[] { 5, 1, 8, 2 }, new[] { forOrder2, broken, quality, broken2 });
            // The quote in the house code is doubled inside the inlined literal, giving
            // HouseCode='S''Z' in the text of r[12].
            Assert.Equal(4, storage.GetForOrder("S'Z", "P1"));
            Assert.Equal(0, storage.GetQuality("SZ", "P1"));
            string warehouse;
            // These three calls run while a unit of work is open and completed; warehouse is
            // declared outside the block so it can be checked after disposal.
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                Assert.True(storage.IsOOSByOrder("SZ", "P1", 3001L, 2, "T1", 3));
                Assert.False(storage.IsOOSByOrder("SZ", 77L, "P1", 3));
                Assert.True(storage.DirectSendAPI("440300", "P1,P2", out warehouse));
                uow.Complete();
            }
            Assert.Equal("BJ", warehouse);

            // Requests in call order: r[0] to r[4] are the position and limit updates, r[7] and
            // r[8] the two out-of-stock checks, r[12] GetForOrder, and r[14] to r[16] the calls
            // made in the unit of work.
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "P1", "SZ", "A-01" }, r[0].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal("A-01", r[1]["@Pos"]);
            Assert.Equal(new object[] { "SZ", "P1", 3, 20 }, r[3].Parameters.Take(4).Select(p => p.Value));
            Assert.Equal("X-01", r[4]["@BrokenPos"]);
            Assert.Equal(new object[] { "P1", "SZ", 3 }, r[7].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(new object[] { 1, "P1", "SZ", 3 }, r[8].Parameters.Take(4).Select(p => p.Value));
            Assert.Contains("HouseCode='S''Z' and ProductCode='P1'", r[12].Text);
            // All six inputs are compared without Take, since ProcStorageIsOOSByOrder declares no
            // output parameters.
            Assert.Equal(new object[] { "SZ", "P1", 3001L, 2, "T1", 3 }, r[14].Parameters.Select(p => p.Value));
            Assert.Equal(77L, r[15]["@LineId"]);
            Assert.Equal(new object[] { "440300", "P1,P2" }, new[] { r[16]["@AreaId"], r[16]["@Products"] });
        }

        [Fact]
        public void ListsPagesAndReportsComeBackFromTheirCommands()
        {
            // One row shared by every answer, so most checks below only show that this row reached
            // the caller.
            DataTable one = Data.Table("ProductCode,Quality", Data.Row("P1", 3));
            // The answer carries both a result table and the paging outputs; r[0] confirms house,
            // page size 10 and page number 2 go out in declaration order.
            Server.Procedure("ProcStoragePagingByHouseCode", "@HouseCode varchar(20), " + Paging, c => new Answer { Tables = { one }, Outputs = { ["@Records"] = 31, ["@Pages"] = 4 } });
            Server.Procedure("ProcStorageSelectQualityPos", "@HouseCode varchar(20), @Pos varchar(20), @ProductCode varchar(20), @ProductStatus varchar(10)", c => Answer.Rows(one));
            Server.Procedure("ProcStorageSelectQualityLimit", "@Index int, @HouseCode varchar(20), @Pos varchar(20), @ProductCode varchar(20), @BoxCapability varchar(20)", c => Answer.Rows(one));
            Server.Procedure("ProcStorageSelectQualityLimitPagingByCondition", "@Condition nvarchar(4000), " + Paging, c => new Answer { Tables = { one }, Outputs = { ["@Records"] = 1, ["@Pages"] = 1 } });
            Server.Procedure("ProcStorageView", HP, c => Answer.Rows(one));
            Server.Procedure("ProcStorageListForParticular", HP, c => Answer.Rows(one));
            Server.Procedure("ProcView_StorageClothesSelectBroken", "@HouseCode varchar(20)", c => Answer.Rows(one));
            Server.Procedure("ProcStorageListByFiliale", HP, c => Answer.Rows(one));
            // Answers a single description cell; GetStatus returns the whole data set and the test
            // reads its first cell.
            Server.Procedure("ProcStatusCodeInfo", "@CodeType nvarchar(50)", c => Rows("CodeDesc", "缺货"));
            Server.Procedure("ProcLocationStorageQuery", "@Index int, @ProductCode varchar(20), @HouseCode varchar(20)", c => Answer.Rows(one));
            Server.Procedure("ProcLocationStorageQueryByLocation", "@Index int, @LocationNo varchar(20)", c => Answer.Rows(one));
            Server.Procedure("ProcStorageForOrderOccupyQuery", HP, c => Answer.Rows(one));
            Server.Procedure("ProcPagingLocationStorageByCondition", "@HouseCode varchar(20), @HouseTypeName nvarchar(50), @DistrictCode varchar(20), @DistrictName nvarchar(50), @BelongTo varchar(10), " + Paging, c => new Answer { Tables = { one }, Outputs = { ["@Records"] = 12, ["@Pages"] = 2 } });
            // Fragments of the inline SQL built by the reader, grouping and box methods below; a
            // query is answered by the registration whose fragment it contains.
            Server.Query("inner join Clothes c on s.Productcode=c.ClothesCode", c => Answer.Rows(one));
            Server.Query("FROM dbo.LocationStorage AS ls(nolock)", c => Answer.Rows(one));
            Server.Query("FROM dbo.Storage AS s(nolock)", c => Answer.Rows(one));
            Server.Query("from Storage s,StoreHouse h", c => Answer.Rows(one));
            Server.Query("from View_zxjStorageResult", c => Answer.Rows(one));
            // The test reads the ProductCode of the first row as the box code that getBoxCode
            // returns.
            Server.Query("select * from Storage(nolock) where ProductName=@ProductName", c => Rows("ProductCode", "BX005"));

            var storage = new Storage();
            Assert.Equal(1, storage.PagingByHouseCode("SZ", 10, 2, out int records, out int pages).Tables[0].Rows.Count);
            Assert.Equal(new[] { 31, 4 }, new[] { records, pages });
            Assert.Single(storage.SelectQualityPos("SZ", "A-", "P1", "1").Tables[0].Rows);
            Assert.Single(storage.SelectQualityLimit(2, "SZ", "A-", "P1", "20").Tables[0].Rows);
            Assert.Single(storage.QualityLimitPagingByCondition("where 1=1", 10, 1, out records, out pages).Tables[0].Rows);
            // View returns an open IDataReader rather than a data set; the using block disposes it
            // before the next call.
            using (IDataReader reader = storage.View("SZ", "P1"))
            {
                Assert.True(reader.Read());
                Assert.Equal("P1", reader["ProductCode"]);
            }
            Assert.Single(storage.ListForParticular("SZ", "P1").Tables[0].Rows);
            Assert.Single(storage.ListBroken("SZ").Tables[0].Rows);
            Assert.Single(storage.ListForFiliale("SZ", "P1").Tables[0].Rows);
            // The category list arrives already parenthesised and is spliced into an in clause as
            // is, while the product code becomes a prefix match; r[8] pins the resulting where
            // clause.
            using (IDataReader reader = storage.GetAllStorage("SZ", "P1", "('01','02')"))
            {
                Assert.True(reader.Read());
            }
            using (IDataReader reader = storage.GetAllStorageBig("D1"))
            {
                Assert.True(reader.Read());
            }
            using (IDataReader reader = storage.GetAllStorageSmall("D1"))
            {
                Assert.True(reader.Read());
            }
            Assert.Single(storage.GroupByHouseCode("P1").Tables[0].Rows);
            Assert.Single(storage.Get3CityStock("P1").Tables[0].Rows);
            // An empty product code drops the product filter, so r[13] has no where t.Productcode
            // clause while r[12] has one.
            Assert.Single(storage.Get3CityStock4WMS("").Tables[0].Rows);
            Assert.Equal("缺货", storage.GetStatus("商品状态").Tables[0].Rows[0][0]);
            Assert.Single(storage.LocationStorageQuery(1, "P1", "SZ").Tables[0].Rows);
            Assert.Single(storage.LocationStorageQueryByLocation(1, "A-01").Tables[0].Rows);
            Assert.Single(storage.StorageForOrderOccupyQuery("SZ", "P1").Tables[0].Rows);
            // House type, district and ownership go in as parameters; r[18] checks the seven
            // inputs in order ahead of the two paging outputs.
            Assert.Single(storage.PagingLocationStorageByCondition("SZ", "大件", "D1", "一区", "00", 10, 1, out int recordsCount, out int pagesCount).Tables[0].Rows);
            Assert.Equal(new[] { 12, 2 }, new[] { recordsCount, pagesCount });
            // The box code is sent as @ProductName with a fixed suffix appended, so B1 gives the
            // value checked on r[19].
            Assert.Equal("BX005", storage.getBoxCode("B1"));

            // r[8] to r[10] are the three reader queries, r[12] and r[13] the two Get3CityStock
            // calls, r[14] GetStatus, r[18] the location paging and r[19] getBoxCode.
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "SZ", 10, 2 }, r[0].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(new object[] { "SZ", "A-", "P1", "1" }, r[1].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 2, "SZ", "A-", "P1", "20" }, r[2].Parameters.Select(p => p.Value));
            Assert.Contains("where s.HouseCode='SZ' and c.CategoryCode in ('01','02') and s.ProductCode like 'P1%' order by ClothesCode", r[8].Text);
            Assert.Contains("l.DistrictCode = 'D1'", r[9].Text);
            Assert.Contains("where t.Productcode='P1' order by ProductCode", r[12].Text);
            Assert.DoesNotContain("where t.Productcode", r[13].Text);
            Assert.Equal("商品状态", r[14].Parameters[0].Value);
            Assert.Equal(new object[] { "SZ", "大件", "D1", "一区", "00", 10, 1 }, r[18].Parameters.Take(7).Select(p => p.Value));
            Assert.Equal("B1号箱", r[19]["@ProductName"]);
        }

        [Fact]
        public void PagingConditionsAreBuiltFromTheGivenCriteria()
        {
            // Every handler appends the @Condition it receives, so conditions lists the where
            // clauses in call order, whichever of the three procedures a call reaches.
            var conditions = new List<string>();
            Server.Procedure("ProcStoragePagingByCondition", "@Condition nvarchar(4000), " + Paging, c => { conditions.Add((string)c["@Condition"]); return Data.Outputs("@Records", 1, "@Pages", 1); });
            Server.Procedure("ProcStoragePagingByCondition4WMS", "@Condition nvarchar(4000), " + Paging, c => { conditions.Add((string)c["@Condition"]); return Data.Outputs("@Records", 1, "@Pages", 1); });
            Server.Procedure("ProcStorageByCondition", "@Condition nvarchar(4000)", c => { conditions.Add((string)c["@Condition"]); return Answer.Empty; });

            var storage = new Storage();
            // Every criterion set: house is an equality, product code and quality position become
            // prefix matches, the list an in clause, and mode 1 adds the Quality, Broken or
            // Unrepaired filter seen in conditions[0].
            storage.PagingByCondition("SZ", "P1", "A-", new List<string> { "01", "02" }, 1, 10, 1, out int records, out int pages);
            // All criteria null with mode 9: only CategoryCode='0' is added, as conditions[1]
            // shows.
            storage.PagingByCondition(null, null, null, null, 9, 10, 1, out records, out pages);
            // The trailing category 5 replaces the list with its child categories looked up
            // through New_Category_Relation, or the category itself, and mode 3 adds Quality>0.
            storage.PagingByCondition("SZ", "P1", "A-", null, 3, 10, 1, out records, out pages, 5);
            // Nulls, mode 0 and category 0 add nothing, leaving only where 1=1 followed by a
            // space.
            storage.PagingByCondition(null, null, null, null, 0, 10, 1, out records, out pages, 0);
            // Overload without a category list: empty product and position strings are skipped,
            // mode 2 adds ForOrder>0, and here a space follows the house literal, unlike the other
            // overload.
            storage.PagingByCondition("SZ", "", "", 2, 10, 1, out records, out pages);
            // QueryByCondition with mode 6 compares Quality with ForOrder.
            storage.QueryByCondition("SZ", "P1", "", 6);
            // A category list with mode 0 gives only the house filter and the in clause.
            storage.QueryByCondition("SZ", "", "", 0, new List<string> { "03" });

            // Exact strings are pinned, including the double spaces and the missing space before
            // and ClothesCode, so any change in spacing breaks these checks.
            Assert.Equal("where 1=1  and HouseCode='SZ'and ClothesCode like 'P1%' and QualityPos like 'A-%' and CategoryCode in ('01','02') and (Quality>0 or Broken>0 or Unrepaired>0)", conditions[0]);
            Assert.Equal("where 1=1  and CategoryCode='0'", conditions[1]);
            Assert.StartsWith("where 1=1  and HouseCode='SZ'and ClothesCode like 'P1%' and QualityPos like 'A-%' and ( CategoryCode in (select ChildCategoryCode from New_Category_Relation", conditions[2]);
            Assert.EndsWith("where categorycode= 5) or CategoryCode=5) and Quality>0", conditions[2]);
            Assert.Equal("where 1=1 ", conditions[3]);
            Assert.Equal("where 1=1  and HouseCode='SZ' and ForOrder>0", conditions[4]);
            Assert.Equal("where 1=1  and HouseCode='SZ'and ClothesCode like 'P1%' and Quality <> ForOrder", conditions[5]);
            Assert.Equal("where 1=1  and HouseCode='SZ' and CategoryCode in ('03')", conditions[6]);
        }

        [Fact]
        public void AFailedPagingCallGivesNullAndZeroCounts()
        {
            // Both paging procedures fail with a deadlock error.
            Server.Procedure("ProcStoragePagingByCondition", "@Condition nvarchar(4000), " + Paging, c => Answer.Fail(1205, "deadlock"));
            Server.Procedure("ProcStorageSelectQualityLimitPagingByCondition", "@Condition nvarchar(4000), " + Paging, c => Answer.Fail(1205, "deadlock"));

            var storage = new Storage();
            // PagingByCondition is expected to return null and set both counts to 0 instead of
            // throwing.
            Assert.Null(storage.PagingByCondition("SZ", "", "", null, 0, 10, 1, out int records, out int pages));
            Assert.Equal(new[] { 0, 0 }, new[] { records, pages });
            Assert.Null(storage.QualityLimitPagingByCondition("x", 10, 1, out records, out pages));
            // Two requests for two calls, so a failed call is not retried.
            Assert.Equal(2, Server.Requests.Count);
        }

        [Fact]
        public void BoxStatisticsFilterByHouseTimeAndBox()
        {
            // Matches the box consumption query and answers one row with ProductNumber 3; the
            // count query below answers 6.
            Server.Query("AS ProductNumber", c => Answer.Rows(Data.Table("BoxType,BoxType1,ProductNumber", Data.Row("B1", "BX005", 3))));
            Server.Query("SELECT COUNT(*) AS BoxNumber FROM dbo.OrderForm(nolock)", c => Rows("BoxNumber", 6));

            var storage = new Storage();
            // One box with house and times: r[0] selects the box and its mapped code as BoxType
            // and BoxType1, then matches BoxNo three ways: the box, the mapped code, and the
            // mapped code with BX replaced.
            Assert.Equal(3, storage.OrderBoxConsumeStat("SZ", "2026-12-01", "2026-12-02", "B2", "").Tables[0].Rows[0]["ProductNumber"]);
            // A box list instead: the empty entry is skipped, each box gets its own parenthesised
            // SELECT joined by union, and with empty times no PackTime filter is written.
            storage.OrderBoxConsumeStat("SZ", "", "", "", "B1,,B9");
            // With an empty house the house filter is omitted, which leaves the extra spaces after
            // where seen in r[2].
            Assert.Equal(6, storage.GetOrderBoxCount("", "2026-12-01", "2026-12-02", "B7"));

            Request[] r = Server.Requests.ToArray();
            Assert.Contains("SELECT 'B2' AS BoxType,'BX006' AS BoxType1", r[0].Text);
            Assert.EndsWith("houseCode in('SZ') and PackTime between '2026-12-01' and '2026-12-02' and (UPPER(BoxNo)=UPPER('B2') or UPPER(BoxNo)=UPPER('BX006') OR UPPER(BoxNo)=UPPER(REPLACE('BX006','BX','Box')))", r[0].Text);
            Assert.StartsWith("(SELECT 'B1' AS BoxType,'BX005' AS BoxType1", r[1].Text);
            Assert.Contains(") union (SELECT 'B9' AS BoxType,'BX003' AS BoxType1", r[1].Text);
            Assert.DoesNotContain("PackTime", r[1].Text);
            Assert.EndsWith("where   PackTime between '2026-12-01' and '2026-12-02' and (UPPER(BoxNo)=UPPER('B7') or UPPER(BoxNo)=UPPER('BX001') OR UPPER(BoxNo)=UPPER(REPLACE('BX001','BX','Box')))", r[2].Text);
            // With no box given, both methods answer without sending a query: an empty table and
            // 0, with the request count still at 3.
            Assert.Empty(storage.OrderBoxConsumeStat("", "", "", "", "").Tables[0].Rows);
            Assert.Equal(0, storage.GetOrderBoxCount("", "", "", ""));
            Assert.Equal(3, Server.Requests.Count);
        }
    }
}
