/*
 * Checks that the Area data-access class sends the expected SQL text and parameters to the
 * scripted Server and turns each reply into the value its caller gets back. Each test first
 * scripts answers keyed by a fragment of command text, then calls Area methods, then inspects
 * Server.Requests in the order the commands were sent. The tests cover saving a changed DataTable,
 * readers that return rows, scalar readers and their empty fallbacks, stored procedures with
 * output parameters, plain text writers, and the condition builder behind ListByCondition. Request
 * indexes in the assertions follow the exact order of the calls above them, so adding, removing or
 * reordering a call means renumbering those indexes.
 */
using System.Data;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    /// <summary>
    /// Gets Server, Data and Answer from StandInTest and passes the fixture on to the base
    /// constructor.
    /// </summary>
    public class AreaTests : StandInTest
    {
        public AreaTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void UpdateAreaDataTableInsertsAddedRowsAndUpdatesModifiedRowsByTheirOriginalId()
        {
            // Both scripted commands report one affected row; UpdateAreaDataTable is expected to
            // send exactly one insert and one update for the two changed rows.
            Server.Query("Insert Into Area(AreaID,Area,Father,IsShow,Remark)", call => Answer.Affected(1));
            Server.Query("Update Area Set IsShow=@IsShow,Remark=@Remark where AreaID=@AreaID", call => Answer.Affected(1));
            DataTable areas = Data.Table("AreaID,Area,Father,IsShow,Remark", Data.Row("440305", "南山区", "440300", true, "默认"));
            // AcceptChanges marks the seeded row Unchanged, so the edits below make it Modified
            // while the row added afterwards stays Added; without this call both rows would be
            // Added and no update would be sent.
            areas.AcceptChanges();
            areas.Rows[0]["IsShow"] = false;
            areas.Rows[0]["Remark"] = "暂停配送";
            // The null Remark is expected to go out as DBNull.Value in the insert's @Remark.
            areas.Rows.Add("440306", "宝安区", "440300", true, null);

            new Area().UpdateAreaDataTable(areas);

            // Single also checks that the modified row produced only one update and that the
            // unchanged columns were not sent as a second statement.
            Request update = Server.Requests.Single(r => r.Text.StartsWith("Update Area"));
            Assert.Equal(new object[] { "440305", false, "暂停配送" }, new[] { "@AreaID", "@IsShow", "@Remark" }.Select(n => update[n]));
            Request insert = Server.Requests.Single(r => r.Text.StartsWith("Insert Into Area"));
            Assert.Equal(new object[] { "440306", "宝安区", "440300", true, System.DBNull.Value }, new[] { "@AreaID", "@Area", "@Father", "@IsShow", "@Remark" }.Select(n => insert[n]));
            // A null GetChanges shows that UpdateAreaDataTable accepts the table's changes after a
            // successful save, so saving the same table again sends nothing.
            Assert.Null(areas.GetChanges());
        }

        [Fact]
        public void RegionReadersSendTheirKeyAndReturnTheRows()
        {
            // Every reader is answered with this same one-row table, so each entry only has to
            // check the Name cell.
            DataTable rows = Data.Table("Id,Name", Data.Row("44", "广东"));
            Area area = new Area();
            // Each entry holds the fragment that must appear in the reader's command, the call
            // itself, and the value expected as its first parameter; null means the command has no
            // parameters.
            var reads = new (string Fragment, System.Func<DataSet> Call, object Key)[]
            {
                ("from  Province ", area.GetProvinces, null),
                ("from  ProvinceNew ", area.GetProvincesNew, null),
                ("from City where father = @father", () => area.GetCitiesByProvince("44"), "44"),
                ("from CityNew where father = @father", () => area.GetCitiesByProvinceNew("44"), "44"),
                ("from area where isshow=1 and father=@father", () => area.GetAreasByCity("4403"), "4403"),
                ("from areaNew where isshow=1 and father=@father", () => area.GetAreasByCityNew("4403"), "4403"),
                ("FROM [City] where [father]=@father", () => area.GetAllCitiesByProvince("44"), "44"),
                ("FROM [Area] as a left outer join AreaExpress", () => area.GetAllAreasByCity("4403"), "4403"),
                ("from view_area where province like", () => area.FindAddr("南山"), "南山"),
                ("from areaexpress as ae(nolock)", () => area.GetAreaExpress("440305"), "440305"),
                ("from areaexpressnew as ae(nolock)", () => area.GetAreaExpressNew("440305"), "440305"),
                ("from areaexpress as ae(nolock) left outer join\n\tview_area", area.ExportAreaSetting, null),
                ("from areaexpressnew as ae(nolock) left outer join\n\tview_areanew", area.ExportAreaSettingNew, null),
            };
            foreach (var read in reads)
            {
                // Clearing before each reader makes Requests[0] that reader's own command; the
                // reader's fragment is scripted again right after.
                Server.Clear();
                Server.Query(read.Fragment, call => Answer.Rows(rows));
                Assert.Equal("广东", read.Call().Tables[0].Rows[0]["Name"]);
                // DefaultIfEmpty turns a parameterless command into "none", which is what a null
                // Key becomes, and only the first parameter's value is compared.
                Assert.Equal(read.Key ?? (object)"none", Server.Requests[0].Parameters.Select(p => p.Value).DefaultIfEmpty("none").First());
            }

            Server.Clear();
            Server.Query("from view_area where province like", call => Answer.Rows(rows));
            area.FindAddr("南山");
            // FindAddr must go to the database named SelnotecQuery and not to the default one.
            Assert.Equal("SelnotecQuery", Server.Requests[0].Database);
            // Two result sets in one reply; GetAllProvinceAndCity must keep both as separate
            // tables in its DataSet.
            Server.Query("Select * from Province Select * from City", call => Answer.Rows(rows, rows));
            Assert.Equal(2, area.GetAllProvinceAndCity().Tables.Count);
            Server.Query("where area.father in (select cityID from city where HasRuFengDa = 1)", call => Answer.Rows(rows));
            Server.Query("select * from DistrictList", call => Answer.Rows(rows));
            Server.Query("LEFT JOIN dbo.AreaWarehouse awh", call => Answer.Rows(rows));
            Server.Query("LEFT JOIN dbo.AreaWarehouseNew awh", call => Answer.Rows(rows));
            // These four readers return a DataTable instead of a DataSet, so the Name cell is read
            // straight from the table.
            Assert.All(new[] { area.GetAreaByRuFengDa(), area.GetDistrict(), area.GetAreaWarehouse("440305"), area.GetAreaWarehouseNew("440305") },
                table => Assert.Equal("广东", table.Rows[0]["Name"]));
        }

        [Fact]
        public void ScalarReadersMapTheirValueAndTheirEmptyCases()
        {
            Area area = new Area();
            Server.Query("select  father from  City where CityName =@CityName", call => Answer.Scalar("44"));
            Server.Query("Select AreaID From View_Area", call => Answer.Scalar("440305"));
            Server.Query("and c.CityName=@city and p.Province=@province", call => Answer.Scalar("顺丰"));
            // The overload that takes only an area id gets no row back and must turn that into
            // string.Empty.
            Server.Query("where a.areaid=@areaid and a.expresscompanyid=e.expresscompanyid", call => Answer.Empty);
            Server.Query("Select Remark from area(nolock)", call => Answer.Scalar("偏远"));
            Server.Query("Select Remark from areanew(nolock)", call => Answer.Empty);
            Server.Query("Select IsReplacement from area", call => Answer.Scalar(true));
            Server.Query("Select IsPos from area(nolock)", call => Answer.Scalar(false));
            // The answer depends on the parameter: @Father "44" gets 440399, and any other value
            // gets DBNull, which GetMaxAreaIDByProvince must map to -1.
            Server.Query("select max(AreaID) from Area,City", call => Answer.Scalar(call["@Father"].Equals("44") ? (object)440399 : System.DBNull.Value));
            // QuerySeqIsExist is true when the query returns any row; the single Seq row here
            // makes it true.
            Server.Query("SELECT * FROM dbo.AreaExpress where", call => Data.One("Seq", 1));
            Server.Query("as Weight FROM dbo.AreaExpress", call => Data.One("Weight", 60));
            // Each warehouse name is followed by CRLF, so two rows give both names each ending in
            // "\r\n"; the New variant's empty table gives "".
            Server.Query("FROM dbo.AreaWarehouse awh", call => Answer.Rows(Data.Table("HouseName", Data.Row("北京仓"), Data.Row("上海仓"))));
            Server.Query("FROM dbo.AreaWarehouseNew awh", call => Answer.Rows(Data.Table("HouseName")));

            Assert.Equal("44", area.GetProvinceID("深圳市"));
            Assert.Equal("440305", area.GetAreaID("广东", "深圳市", "南山区"));
            Assert.Equal("顺丰", area.GetDefaultExpress("南山区", "深圳市", "广东"));
            Assert.Equal(string.Empty, area.GetDefaultExpress("440305"));
            Assert.Equal("偏远", area.GetRemark("440305"));
            Assert.Equal(string.Empty, area.GetRemarkNew("440305"));
            Assert.True(area.QueryIsReplacement("440305"));
            Assert.False(area.IsPos("440305"));
            Assert.Equal(440399, area.GetMaxAreaIDByProvince("44"));
            Assert.Equal(-1, area.GetMaxAreaIDByProvince("45"));
            Assert.True(area.QuerySeqIsExist("440305", "BJ", "1", 2));
            Assert.Equal(60, area.GetWeight("440305", "BJ", "1"));
            Assert.Equal("北京仓\r\n上海仓\r\n", area.GetAreaWarehouseList("440305"));
            Assert.Equal("", area.GetAreaWarehouseListNew("440305"));
            // Requests[1] is the query sent by GetAreaID, the second call above, and its names are
            // checked against the arguments passed to it.
            Assert.Equal(new object[] { "广东", "深圳市", "南山区" }, new[] { "@province", "@city", "@area" }.Select(n => Server.Requests[1][n]));
            // Requests[10] is QuerySeqIsExist: counting from GetProvinceID at 0 and the two
            // GetMaxAreaIDByProvince calls at 8 and 9.
            Assert.Equal(new object[] { "440305", "BJ", "1", 2 }, new[] { "@AreaID", "@HouseCode", "@TransferId", "@Seq" }.Select(n => Server.Requests[10][n]));
        }

        [Fact]
        public void ProceduresGetTheirArgumentsInSlotOrderAndOutputsAreReadBack()
        {
            // Both area-setting procedures declare this same parameter list; with declared slots,
            // the values can be compared in order, as the line that checks requests[1] does.
            const string setting = "@AreaID nvarchar(50), @HouseCode nvarchar(50), @ExpressCompanyID nvarchar(50), @LimitTime nvarchar(50), @TransferID nvarchar(50), @Weight nvarchar(50), @BeginTime nvarchar(50), @EndTime nvarchar(50), @Remark nvarchar(200), @Oper nvarchar(50), @IP nvarchar(50), @IsDelete int";
            // CreateCity must return the @Result output and copy the @CityID output ("4499") into
            // its out argument.
            Server.Procedure("ProcCityInsert", "@City nvarchar(50), @ProvinceID nvarchar(50), @Result bit output, @CityID nvarchar(50) output", call => new Answer { Outputs = { ["@Result"] = true, ["@CityID"] = "4499" } });
            Server.Procedure("ProcAreaSettingEx2", setting, call => Answer.Affected(1));
            Server.Procedure("ProcAreaSettingExNew", setting, call => Answer.Affected(1));
            Server.Procedure("ProcAreaBusinessSettingEx", "@Index int, @AreaID nvarchar(50), @IsReplacement int, @IsPhoneCmbChina int, @IsPOS int, @Oper nvarchar(50), @IP nvarchar(50), @Result bit output", call => new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcAreaWarehouseInsert", "@AreaID nvarchar(50), @HouseCode nvarchar(50), @OrderBy int, @Oper nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcAreaWarehouseInsertNew", "@AreaID nvarchar(50), @HouseCode nvarchar(50), @OrderBy int, @Oper nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcAreaExpressUpdateSeq", "@AreaID nvarchar(50), @HouseCode nvarchar(50), @ExpressCompanyID int, @TransferID nvarchar(50), @Weight int, @Seq int", call => Answer.Affected(1));

            Area area = new Area();
            string cityId;
            Assert.True(area.CreateCity("新城", "44", out cityId));
            area.AreaSetting("440305", "BJ", "3", "48", "1", "10", "08:00", "18:00", "备注", "admin", "10.0.0.1", 0);
            area.AreaSettingNew("440305", "BJ", "3", "48", "1", "10", "08:00", "18:00", "备注", "admin", "10.0.0.1", 1);
            Assert.True(area.AreaBusinessSetting(1, "440305", 1, 0, 1, "admin", "10.0.0.1"));
            area.AddAreaWarehouse("440305", "BJ", 1, "admin");
            area.AddAreaWarehouseNew("440305", "SH", 2, "admin");
            area.UpdateAreaExpress("440305", "BJ", 3, "1", 20, 2);

            Assert.Equal("4499", cityId);
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "新城", "44" }, new[] { "@City", "@ProvinceID" }.Select(n => requests[0][n]));
            // All twelve AreaSetting arguments arrive in declared slot order, with the trailing 0
            // in @IsDelete.
            Assert.Equal(new object[] { "440305", "BJ", "3", "48", "1", "10", "08:00", "18:00", "备注", "admin", "10.0.0.1", 0 }, requests[1].Parameters.Select(p => p.Value));
            Assert.Equal(1, requests[2]["@IsDelete"]);
            // Take(7) leaves out the trailing @Result output, which is answered true and is what
            // AreaBusinessSetting returns.
            Assert.Equal(new object[] { 1, "440305", 1, 0, 1, "admin", "10.0.0.1" }, requests[3].Parameters.Take(7).Select(p => p.Value));
            // requests[5] is AddAreaWarehouseNew, the sixth call, carrying its own house code and
            // order value.
            Assert.Equal(new object[] { "SH", 2 }, new[] { "@HouseCode", "@OrderBy" }.Select(n => requests[5][n]));
            // UpdateAreaExpress keeps the numeric company id, weight and seq as ints and the
            // transfer id as a string.
            Assert.Equal(new object[] { "440305", "BJ", 3, "1", 20, 2 }, requests[6].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void TextWritersSendTheirValues()
        {
            Server.Query("Update City set IsShow='False' where CityID=@CityID", call => Answer.Affected(1));
            Server.Query("Update Area set ExpressCompanyID=5 where areaID=@areaID", call => Answer.Affected(1));
            // One row is affected only for 440305, so UpdateAreaExpressPrice must return true when
            // a row changed and false when none did.
            Server.Query("Update Area set ExpressPrice=12.5 where areaID=@areaID", call => Answer.Affected(call["@areaID"].Equals("440305") ? 1 : 0));
            Server.Query("delete FROM dbo.AreaExpress where", call => Answer.Affected(1));
            // The in-list passed to DeleteAreaWareHouse is expected verbatim inside the command
            // text, not as a parameter.
            Server.Query("delete from AreaWarehouse where AreaId=@AreaId and WarehouseId not in ('BJ','SH')", call => Answer.Affected(1));
            Server.Query("delete from AreaWarehouseNew where AreaId=@AreaId and WarehouseId not in ('BJ')", call => Answer.Affected(1));

            Area area = new Area();
            area.SetCityShow("4403", false);
            area.UpdateAreaExpressCompanyID("440305", 5);
            Assert.True(area.UpdateAreaExpressPrice("440305", 12.5m));
            Assert.False(area.UpdateAreaExpressPrice("999999", 12.5m));
            area.DeleteAreaExpress("440305", "BJ", 3, "1");
            area.DeleteAreaWareHouse("440305", "('BJ','SH')");
            area.DeleteAreaWareHouseNew("440305", "('BJ')");

            Assert.Equal("4403", Server.Requests[0]["@CityID"]);
            // Requests[4] is DeleteAreaExpress, after SetCityShow, the company id update and the
            // two price updates.
            Assert.Equal(new object[] { "440305", "BJ", 3, "1" }, Server.Requests[4].Parameters.Select(p => p.Value));
            // Each of the seven calls sends exactly one command.
            Assert.Equal(7, Server.Requests.Count);
        }

        [Fact]
        public void ListByConditionJoinsStorehousesOrExpressesAndAddsTheFiltersGiven()
        {
            Server.Query("from view_area as a(nolock)", call => Data.One("AreaID", "440305"));
            Server.Query("from view_areanew as a(nolock)", call => Data.One("AreaID", "440306"));

            Area area = new Area();
            // An empty house code joins AreaStoreHouse and dbo.Area and appends the caller's
            // condition unchanged.
            Assert.Equal("440305", area.ListByCondition(" where a.Province='广东'", "", 0).Tables[0].Rows[0]["AreaID"]);
            area.ListByCondition(" where a.Province='广东'", "BJ", 0);
            // A non-zero express company id switches the join to AreaExpress and appends that id
            // as a literal after the house-code filter.
            area.ListByCondition(" where a.Province='广东'", "BJ", 3);
            Assert.Equal("440306", area.ListByConditionNew(" where 1=1", "", 0).Tables[0].Rows[0]["AreaID"]);
            area.ListByConditionNew(" where 1=1", "BJ", 0);
            area.ListByConditionNew(" where 1=1", "BJ", 3);

            string[] texts = Server.Requests.Select(r => r.Text).ToArray();
            Assert.EndsWith("AreaStoreHouse as t(nolock) on a.areaID=t.areaID  JOIN dbo.Area ar ON ar.areaID=a.areaID  where a.Province='广东'", texts[0]);
            Assert.EndsWith("where a.Province='广东' and t.houseCode=@houseCode", texts[1]);
            Assert.Contains("AreaExpress as t(nolock)", texts[2]);
            Assert.EndsWith("and t.houseCode=@houseCode and t.ExpressCompanyID=3", texts[2]);
            // The New variant joins AreaStoreHouseNew without the extra join on dbo.Area.
            Assert.EndsWith("AreaStoreHouseNew as t(nolock) on a.areaID=t.areaID  where 1=1", texts[3]);
            Assert.EndsWith(" where 1=1 and t.houseCode=@houseCode", texts[4]);
            Assert.Contains("AreaExpressNew as t(nolock)", texts[5]);
            Assert.EndsWith("and t.houseCode=@houseCode and t.ExpressCompanyID=3", texts[5]);
            Assert.Equal("BJ", Server.Requests[1]["@houseCode"]);
        }
    }
}
