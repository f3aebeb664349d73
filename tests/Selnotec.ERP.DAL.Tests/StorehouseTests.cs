using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class StorehouseTests : StandInTest
    {
        private const string InsertParameters = "@HouseCode nvarchar(10), @ParentNo nvarchar(10), @HouseType tinyint, @HouseName nvarchar(50), @Address nvarchar(200), @Postalcode nvarchar(10), @Manager nvarchar(20), @Phone nvarchar(20), @Fax nvarchar(20), @Email nvarchar(50)";

        public StorehouseTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// One shared single-row answer serves every view and listing.
        /// </summary>
        private static Answer Houses(Call call)
        {
            return Answer.Rows(Data.Table("HouseCode,HouseName", Data.Row("0101", "北京仓")));
        }

        [Fact]
        public void AHouseIsAddedEditedCancelledViewedListedAndDeleted()
        {
            Server.Procedure("ProcStorehouseInsert", InsertParameters, call => Answer.Affected(1));
            Server.Procedure("ProcStorehouseUpdate", "@HouseCode nvarchar(10), @HouseName nvarchar(50), @Address nvarchar(200), @Postalcode nvarchar(10), @Manager nvarchar(20), @Phone nvarchar(20), @Fax nvarchar(20), @Email nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcStorehouseCancel", "@HouseCode nvarchar(10), @IsCancelled bit", call => Answer.Affected(1));
            Server.Procedure("ProcStorehouseView", "@HouseCode nvarchar(10)", Houses);
            Server.Procedure("ProcStorehouseSelectAll", "", Houses);
            Server.Procedure("ProcStorehouseSelectValid", "", Houses);
            Server.Procedure("ProcStorehouseSelectByHouseType", "@HouseType tinyint", Houses);
            Server.Procedure("ProcStorehouseSelectByHouseTypeNew", "@HouseType tinyint", Houses);
            Server.Procedure("ProcStorehouseEmployeeSelectByEmployeeNo", "@EmployeeNo nvarchar(20)", Houses);
            // These three query answers cover the lookups that send SQL text instead of calling a
            // procedure.
            Server.Query("select houseCode,houseName from StoreHouse where IsCancelled=0", Houses);
            Server.Query("StoreHouse.HouseCode<>'0902'", Houses);
            Server.Query("StoreHouse.HouseCode='0902'", Houses);
            Server.Procedure("ProcStorehouseDelete", "@HouseCode nvarchar(10), @Result bit output", call => new Answer { Outputs = { ["@Result"] = true } });

            Storehouse dal = new Storehouse();
            Assert.True(dal.Add("0101", "01", 1, "北京仓", "北京", "100000", "王", "010", "011", "a@b.c"));
            dal.Edit("0101", "北京一仓", "北京", "100000", "王", "010", "011", "a@b.c");
            dal.Cancel("0101", true);
            string name;
            // View hands back an open SqlDataReader. The using block disposes it, and column 1
            // holds HouseName.
            using (SqlDataReader reader = dal.View("0101"))
            {
                Assert.True(reader.Read());
                name = reader.GetString(1);
            }
            // In call order, requests 3 to 12 are View, the seven listings, ListByType with an
            // array, and Delete.
            DataSet[] lists = { dal.ListAll(), dal.ListValid(), dal.ListByType(1), dal.ListByTypeNew(2), dal.GetManageHouses("E01"), dal.GetManageHousesEx("E01"), dal.GetManageHousesSample("E01", "0902") };
            DataTable byTypes = dal.ListByType(new[] { 1, 3 });
            Assert.True(dal.Delete("0101"));

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal("北京仓", name);
            Assert.All(lists, ds => Assert.Equal("0101", ds.Tables[0].Rows[0]["HouseCode"]));
            Assert.Equal("北京仓", byTypes.Rows[0]["HouseName"]);
            // The house type 1 arrives as a byte, matching the tinyint declaration.
            Assert.Equal(new object[] { "0101", "01", (byte)1, "北京仓", "北京", "100000", "王", "010", "011", "a@b.c" }, requests[0].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "0101", "北京一仓", "北京", "100000", "王", "010", "011", "a@b.c" }, requests[1].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "0101", true }, requests[2].Parameters.Select(p => p.Value));
            Assert.Equal("0101", requests[3]["@HouseCode"]);
            // ListByType and ListByTypeNew send the type as a byte, and the three employee lookups
            // each send the employee number.
            Assert.Equal(new object[] { (byte)1, (byte)2, "E01", "E01", "E01" }, new[] { requests[6]["@HouseType"], requests[7]["@HouseType"], requests[8]["@EmployeeNo"], requests[9]["@EmployeeNo"], requests[10]["@EmployeeNo"] });
            // The array of types is written into an IN list rather than bound.
            Assert.EndsWith("HouseType in (1,3)", requests[11].Text);
            Assert.Equal("0101", requests[12]["@HouseCode"]);
        }

        [Fact]
        public void AFailedInsertGivesFalseAndAFalseDeleteFlagIsHandedBack()
        {
            // SQL error 2627 stands in for a duplicate-key insert.
            Server.Procedure("ProcStorehouseInsert", InsertParameters, call => Answer.Fail(2627, "Violation of PRIMARY KEY constraint 'PK_Storehouse'."));
            Server.Procedure("ProcStorehouseDelete", "@HouseCode nvarchar(10), @Result bit output", call => new Answer { Outputs = { ["@Result"] = false } });

            // Add returns false when the procedure fails, and the null optional values are still
            // sent.
            Assert.False(new Storehouse().Add("0101", "01", 1, "北京仓", null, null, null, null, null, null));
            // Delete returns the procedure's @Result bit, which is false here.
            Assert.False(new Storehouse().Delete("0101"));
            // Both calls reached the server despite their false results.
            Assert.Equal(2, Server.Requests.Count);
        }
    }
}
