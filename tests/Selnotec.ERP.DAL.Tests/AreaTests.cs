using System.Data;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class AreaTests : StandInTest
    {
        public AreaTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void UpdateAreaDataTableInsertsAddedRowsAndUpdatesModifiedRowsByTheirOriginalId()
        {
            Server.Query("Insert Into Area(AreaID,Area,Father,IsShow,Remark)", call => Answer.Affected(1));
            Server.Query("Update Area Set IsShow=@IsShow,Remark=@Remark where AreaID=@AreaID", call => Answer.Affected(1));
            DataTable areas = Data.Table("AreaID,Area,Father,IsShow,Remark", Data.Row("440305", "南山区", "440300", true, "默认"));
            areas.AcceptChanges();
            areas.Rows[0]["IsShow"] = false;
            areas.Rows[0]["Remark"] = "暂停配送";
            areas.Rows.Add("440306", "宝安区", "440300", true, null);

            new Area().UpdateAreaDataTable(areas);

            Request update = Server.Requests.Single(r => r.Text.StartsWith("Update Area"));
            Assert.Equal(new object[] { "440305", false, "暂停配送" }, new[] { "@AreaID", "@IsShow", "@Remark" }.Select(n => update[n]));
            Request insert = Server.Requests.Single(r => r.Text.StartsWith("Insert Into Area"));
            Assert.Equal(new object[] { "440306", "宝安区", "440300", true, System.DBNull.Value }, new[] { "@AreaID", "@Area", "@Father", "@IsShow", "@Remark" }.Select(n => insert[n]));
            Assert.Null(areas.GetChanges());
        }
    }
}
