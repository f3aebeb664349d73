/*
 * Exercises LocationData's stock reads, move logging, moves and paging against scripted queries
 * and procedures, then checks the recorded requests by position. In the first test each call makes
 * one request, so r[0] to r[7] follow the call order, and adding or reordering a call shifts every
 * later index. The second test covers the amount lookup when its query returns no rows.
 */
using System.Data;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock
{
    using Selnotec.ERP.DAL.Stock;

    public class LocationDataTests : StandInTest
    {
        public LocationDataTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void ReadsLogsMovesAndPagesLocationStock()
        {
            // The amount lookup answers the scalar 12 and the method returns it as the string
            // "12". The last test shows that an empty result gives "-1".
            Server.Query("from locationStorage ls,location l", c => Answer.Scalar(12));
            Server.Query("from location l,locationstorage ls", c => Answer.Rows(Data.Table("amount,locationNo,belongto", Data.Row(3, "A-01", "00"))));
            Server.Query("from LocationMoveLog LEFT JOIN dbo.Clothes", c => Answer.Rows(Data.Table("ProductCode,ClothesName", Data.Row("P1", "衬衫"))));
            Server.Query("insert into LocationMoveLog", c => Answer.Affected(1));
            // LocationEmptyQuery picks its query by its first argument: 0 reads locationstorage
            // grouped by locationid, and 1 reads storage grouped by qualityPos. The distinct
            // answers A-01 and B-02 show which query ran.
            Server.Query("from locationstorage(nolock) group by locationid", c => Data.One("locationNo", "A-01"));
            Server.Query("from storage(nolock) group by qualityPos", c => Data.One("locationNo", "B-02"));
            Server.Procedure("ProcLocationMove", "@RealMove bit, @ProductCode varchar(20), @LocationIn varchar(20), @LocationOut varchar(20), @MoveAmount int, @MoveMan varchar(20), @Result int output", c => new Answer { Outputs = { ["@Result"] = 1 } });
            Server.Procedure("ProcLocationMoveSmall", "@RealMove bit, @ProductCode varchar(20), @LocationIn varchar(20), @LocationOut varchar(20), @MoveMan varchar(20), @Result int output", c => new Answer { Outputs = { ["@Result"] = -2 } });
            // Paging answers a result table together with the @Records and @Pages outputs, which
            // come back through the out parameters as 21 and 3.
            Server.Procedure("ProcLocationPagingByCondition", "@Index int, @Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output, @Pages int output", c => new Answer { Tables = { Data.Table("LocationNo", Data.Row("A-01")) }, Outputs = { ["@Records"] = 21, ["@Pages"] = 3 } });

            var data = new LocationData();
            Assert.Equal("12", data.GetAmountByLocationAndProduct("A-01", "P1"));
            Assert.Equal("A-01", data.GetLocationDetailByProductAndCity("P1", "SZ").Tables[0].Rows[0]["locationNo"]);
            Assert.Equal("衬衫", data.GetLocationMoveLogByConditions(" and ProductCode='P1'").Tables[0].Rows[0]["ClothesName"]);
            // As the request check reads them, these arguments are: product, out-location A-01
            // with amount 5, in-location B-02, moved amount 4, mover and district. The remaining
            // values are not checked.
            data.SaveLocationMoveLog("P1", "A-01", 5, "00", "B-02", 1, "01", 4, "admin", "SZ");
            // Unlike the log call, the move methods take the in-location before the out-location.
            Assert.Equal(1, data.LocationMove(true, "P1", "B-02", "A-01", 4, "admin"));
            Assert.Equal(-2, data.SmallLocationMove(false, "P1", "B-02", "A-01", "admin"));
            DataSet page = data.LocationPagingByCondition(1, "where 1=1", 10, 2, out int records, out int pages);
            Assert.Equal(new[] { 21, 3, 1 }, new[] { records, pages, page.Tables[0].Rows.Count });
            // Each reader is disposed by its using block before the next query runs.
            using (IDataReader reader = data.LocationEmptyQuery(0, "where amount is null"))
            {
                Assert.True(reader.Read());
                Assert.Equal("A-01", reader["locationNo"]);
            }
            using (IDataReader reader = data.LocationEmptyQuery(1, "where amount is null"))
            {
                Assert.True(reader.Read());
                Assert.Equal("B-02", reader["locationNo"]);
            }

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "P1", "A-01" }, new[] { r[0]["@ProductCode"], r[0]["@LocationNo"] });
            Assert.Equal("SZ", r[1]["@DistrictCode"]);
            // The condition is appended after a fixed "where 1=1", so it has to begin with " and".
            Assert.EndsWith("where 1=1 and ProductCode='P1'", r[2].Text);
            Assert.Equal(new object[] { "A-01", 5, "B-02", 4, "admin", "SZ" }, new[] { r[3]["@LocationOut"], r[3]["@LocationOutAmount"], r[3]["@LocationIn"], r[3]["@MoveAmount"], r[3]["@MoveMan"], r[3]["@DistrictCode"] });
            Assert.Equal(new object[] { true, "P1", "B-02", "A-01", 4, "admin" }, r[4].Parameters.Take(6).Select(p => p.Value));
            Assert.Equal(new object[] { false, "P1", "B-02", "A-01", "admin" }, r[5].Parameters.Take(5).Select(p => p.Value));
            Assert.Equal(new object[] { 1, "where 1=1", 10, 2 }, r[6].Parameters.Take(4).Select(p => p.Value));
            Assert.EndsWith("where amount is null", r[7].Text);
        }

        [Fact]
        public void AnEmptyAmountQueryGivesMinusOne()
        {
            Server.Query("from locationStorage ls,location l", c => Answer.Rows(Data.Table("amount")));

            Assert.Equal("-1", new LocationData().GetAmountByLocationAndProduct("A-01", "P1"));
        }
    }
}
