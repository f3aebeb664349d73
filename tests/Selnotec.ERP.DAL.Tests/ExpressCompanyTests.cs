/*
 * Checks the ExpressCompany DAL in three groups. Company upkeep goes through stored procedures,
 * finish times are kept in two tables with a derived cut-off time, and lists and reorderings are
 * read through inline SQL. Each test registers answers first, calls the DAL, then reads
 * Server.Requests by position, so the order of calls fixes which request each index names.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class ExpressCompanyTests : StandInTest
    {
        /// <summary>
        /// The ten company fields that both the insert and the update declare; Tail holds the
        /// fields after them.
        /// </summary>
        private const string Company = "@CompanyName nvarchar(50), @Linkman nvarchar(50), @Phone nvarchar(50), @Province nvarchar(50), @City nvarchar(50), @Address nvarchar(200), @Postalcode nvarchar(10), @Bank nvarchar(50), @BankAccount nvarchar(50), @BankCard nvarchar(50)";
        private const string Tail = "@DMSUserID nvarchar(50), @DMSUserPassword nvarchar(50), @UpToFormAdvanceNumber nvarchar(20), @UpToFormAdvanceNumber1 nvarchar(20), @CompanyAllName nvarchar(100), @Email nvarchar(100), @OrderPeak int, @Oper nvarchar(50), @IP nvarchar(50)";
        private const string FinishTime = "@ExpressCompanyID int, @FinishTime varchar(50), @FinishTime1 varchar(50), @FinishTime2 varchar(50), @Oper nvarchar(50), @IP nvarchar(50)";

        public ExpressCompanyTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void CompaniesAreKeptThroughTheirProcedures()
        {
            Server.Procedure("ProcExpressCompanyInsertEx4", Company + ", @IsOwn bit, @ParentID int, @Earnest decimal(18,2), " + Tail, call => Answer.Affected(1));
            // Edit's signature puts @Earnest before @ParentID and adds @Cancelled, unlike the
            // insert's @IsOwn, @ParentID, @Earnest.
            Server.Procedure("ProcExpressCompanyUpdate7", "@ExpressCompanyID int, " + Company + ", @Earnest decimal(18,2), @ParentID int, @Cancelled bit, " + Tail, call => Answer.Affected(1));
            Server.Procedure("ProcExpressCompanyView", "@ExpressCompanyID int", call => Data.One("CompanyName", "顺丰"));
            Server.Procedure("ProcExpressCompanyDelete", "@ExpressCompanyID int", call => Answer.Affected(1));
            Server.Procedure("ProcExpressCompanyByAreaAndHouse", "@AreaID nvarchar(50), @HouseCode nvarchar(50), @TransferID nvarchar(50)", call => Data.One("ExpressCompanyID", 3));
            // The output is true only for the DMS user id "used", so the two checks below return
            // true and false.
            Server.Procedure("ProcExpressCompanyCheckDMSUserID", "@ExpressCompanyID int, @DMSUserID nvarchar(50), @Exists bit output", call => new Answer { Outputs = { ["@Exists"] = call["@DMSUserID"].Equals("used") } });

            ExpressCompany company = new ExpressCompany();
            // The two TimeSpans reach the advance-number parameters as text: 2 hours as
            // "02:00:00", 30 minutes as "00:30:00".
            company.Add("顺丰", "张三", "010", "北京", "北京", "海淀", "100000", "工行", "户名", "6222", true, 0, 500m, "dms", "pwd", new TimeSpan(2, 0, 0), new TimeSpan(0, 30, 0), "顺丰速运", "a@b.c", 800, "admin", "10.0.0.1");
            company.Edit(3, "顺丰", "张三", "010", "北京", "北京", "海淀", "100000", "工行", "户名", "6222", 500m, 0, true, "dms", "pwd", new TimeSpan(2, 0, 0), new TimeSpan(0, 30, 0), "顺丰速运", "a@b.c", 800, "admin", "10.0.0.1");
            using (SqlDataReader reader = company.View(3))
            {
                Assert.True(reader.Read());
                Assert.Equal("顺丰", reader["CompanyName"]);
            }
            company.Delete(3);
            // This method returns a DataTable, not a DataSet, and sends area, house and transfer
            // ids in that order.
            Assert.Equal(3, company.GetExpressByAreaAndHouse("440305", "BJ", "1").Rows[0]["ExpressCompanyID"]);
            Assert.True(company.CheckDMSUserID(3, "used"));
            Assert.False(company.CheckDMSUserID(3, "free"));

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "顺丰", true, 0, 500m, "02:00:00", "00:30:00", 800, "10.0.0.1" },
                new[] { "@CompanyName", "@IsOwn", "@ParentID", "@Earnest", "@UpToFormAdvanceNumber", "@UpToFormAdvanceNumber1", "@OrderPeak", "@IP" }.Select(n => requests[0][n]));
            Assert.Equal(new object[] { 3, 500m, 0, true, "admin" }, new[] { "@ExpressCompanyID", "@Earnest", "@ParentID", "@Cancelled", "@Oper" }.Select(n => requests[1][n]));
            // Requests[2] is the View call, so Delete is the fourth request.
            Assert.Equal(3, requests[3]["@ExpressCompanyID"]);
            Assert.Equal(new object[] { "440305", "BJ", "1" }, requests[4].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void FinishTimesAreAddedWithTheirDifferenceDeletedAndListed()
        {
            Server.Procedure("ProcExpressCompanyFinishTimeInsert1", FinishTime, call => Answer.Affected(1));
            Server.Procedure("ProcExpressCompanyFinishTimeLocalInsert1", FinishTime, call => Answer.Affected(1));
            Server.Procedure("ProcExpressCompanyFinishTimeDelete1", "@ExpressCompanyID int, @FinishTime varchar(50), @Oper nvarchar(50), @IP nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcExpressCompanyFinishTimeLocalDelete1", "@ExpressCompanyID int, @FinishTime varchar(50), @Oper nvarchar(50), @IP nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcExpressCompanyFinishTimeSelect", "@ExpressCompanyID int", call => Answer.Rows(Data.Table("FinishTime", Data.Row("18:00:00"), Data.Row("20:30:00"))));
            Server.Procedure("ProcExpressCompanyFinishTimeLocalSelect", "@ExpressCompanyID int", call => Data.One("FinishTime", "17:00:00"));
            Server.Query("from ExpressCompanyFinishTime  where", call => Data.One("FinishTime", "18:00:00"));
            // An answer with the column but no rows, so the local existence check finds nothing
            // and returns false.
            Server.Query("from ExpressCompanyFinishTimeLocal  where", call => Answer.Rows(Data.Table("FinishTime")));

            ExpressCompany company = new ExpressCompany();
            // Finish 18:00 with 2 hours' advance is sent as 18:00:00, 02:00:00 and 16:00:00, the
            // last being their difference.
            company.AddExpressCompanyFinishTime(3, new TimeSpan(18, 0, 0), new TimeSpan(2, 0, 0), "admin", "10.0.0.1");
            // 17:00 less 1 hour also gives 16:00:00, checked on Requests[1].
            company.AddExpressCompanyFinishTimeLocal(3, new TimeSpan(17, 0, 0), new TimeSpan(1, 0, 0), "admin", "10.0.0.1");
            company.DeleteExpressCompanyFinishTime(3, new TimeSpan(18, 0, 0), "admin", "10.0.0.1");
            company.DeleteExpressCompanyFinishTimeLocal(3, new TimeSpan(17, 0, 0), "admin", "10.0.0.1");

            // The two rows of ProcExpressCompanyFinishTimeSelect's answer come back parsed as
            // TimeSpans.
            Assert.Equal(new[] { new TimeSpan(18, 0, 0), new TimeSpan(20, 30, 0) }, company.GetFinishTimeById(3));
            Assert.Equal(2, company.ExpressCompanyFinishTimeSearch(3).Tables[0].Rows.Count);
            Assert.Single(company.ExpressCompanyFinishTimeLocalSearch(3).Tables[0].Rows);
            // The existence check is inline SQL with the id and the time bound as parameters; it
            // is the eighth request, checked below.
            Assert.True(company.ExpressCompanyFinishTimeExist(3, new TimeSpan(18, 0, 0)));
            Assert.False(company.ExpressCompanyFinishTimeLocalExist(3, new TimeSpan(17, 0, 0)));
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { 3, "18:00:00", "02:00:00", "16:00:00", "admin", "10.0.0.1" }, requests[0].Parameters.Select(p => p.Value));
            Assert.Equal("16:00:00", requests[1]["@FinishTime2"]);
            Assert.Equal(new object[] { 3, "18:00:00" }, requests[7].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void ListsAndOrderingGoThroughTheirQueries()
        {
            // One table serves every list answer, so each method is only checked for the company
            // name in its first row.
            DataTable companies = Data.Table("ExpressCompanyID,CompanyName", Data.Row(3, "顺丰"));
            Server.Query("from  ExpressCompany order by SortNo", call => Answer.Rows(companies));
            Server.Query("from ExpressCompany where Cancelled= 0", call => Answer.Rows(companies));
            Server.Query("from ExpressCompanyNew where Cancelled= 0", call => Answer.Rows(companies));
            // The id is concatenated into the text, so 3 appears literally here and in the
            // ParentID query.
            Server.Query("from ExpressStation where ExpressCompanyID= 3", call => Answer.Rows(companies));
            Server.Query("from ExpressCompany where ParentID= 3", call => Answer.Rows(companies));
            Server.Query("from ExpressCompany where IsOwn=0", call => Answer.Rows(companies));
            // The fragment spans a CR LF line break, so the SQL it matches runs over two lines.
            Server.Query("from ExpressCompany where City \r\nin (select cityID from city where hasselrino=1)", call => Answer.Rows(companies));
            Server.Query("FROM consigninformation where HouseCode=@HouseCode", call => Answer.Rows(companies));
            Server.Query("from ExpressCompany where DeptNo=@DeptNo", call => Answer.Rows(companies));
            // Both numbers of each update go into the text: sort number 2 for company 3, station
            // number 4 for station 9.
            Server.Query("update ExpressCompany set SortNo=2 where ExpressCompanyID=3", call => Answer.Affected(1));
            Server.Query("update ExpressStation set StationNo=4 where ExpressStationID=9", call => Answer.Affected(1));

            ExpressCompany company = new ExpressCompany();
            // The last three methods return DataTables directly, and the others return DataSets.
            // Calls run in this order, making GetConsignInformation's query the eighth request.
            Assert.All(new[] { company.ListAll().Tables[0], company.ListValid().Tables[0], company.ListValidNew().Tables[0], company.GetStations(3).Tables[0],
                company.GetSubStations(3).Tables[0], company.Get3rdPartyCompany(), company.GetSelriNoCompany(), company.GetConsignInformation("BJ") },
                table => Assert.Equal("顺丰", table.Rows[0]["CompanyName"]));
            company.UpdateCompanySortNo(3, 2);
            company.UpdateStationNo(9, 4);
            string name;
            // Returns 3 and sets the out name from the single row the DeptNo query answers.
            Assert.Equal(3, company.GetStationIDByDeptNo("D01", out name));
            Assert.Equal("顺丰", name);
            Assert.Equal("BJ", Server.Requests[7]["@HouseCode"]);
            // After the eight list reads and the two updates, the DeptNo lookup is the eleventh
            // request.
            Assert.Equal("D01", Server.Requests[10]["@DeptNo"]);
        }
    }
}
