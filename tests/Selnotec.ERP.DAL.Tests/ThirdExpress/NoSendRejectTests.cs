using System;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.ThirdExpress
{
    public class NoSendRejectTests : StandInTest
    {
        public NoSendRejectTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ReturnedOrdersAreLoggedQueriedAndLookedUp()
        {
            Server.Query("CodeType = '已出库未配送退回状态'", call => Answer.Rows(Data.Table("CodeNo,CodeDesc", Data.Row("1", "已退回"))));
            // Edit's true result comes from this @Result output, not from a row count.
            Server.Procedure("ProcOrderNoSendBackEdit", "@Index int, @FormCode bigint, @Status int, @RemarkLog nvarchar(200), @RemarkHouse nvarchar(200), @BackLoger nvarchar(50), @InnHouser nvarchar(50), @ServiceMan nvarchar(50), @Result bit output",
                call => new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcOrderNoSendBackQuery", "@Index int, @FormCode bigint, @Status int, @RemarkLog nvarchar(200), @RemarkHouse nvarchar(200), @TimeBegin datetime, @TimeEnd datetime, @TimeType int",
                call => Data.One("FormCode", 2001L));
            // The form code is matched inside the query text itself, so IfOrderNoSendBack must put
            // 2001 into the SQL rather than pass it as a parameter.
            Server.Query("select * from OrderNoSendBack where formcode = 2001", call => Data.One("FormCode", 2001L));

            ERP.DAL.ThirdExpress.NoSendReject reject = new ERP.DAL.ThirdExpress.NoSendReject();
            Assert.Equal("已退回", reject.BindStatus().Tables[0].Rows[0]["CodeDesc"]);
            Assert.True(reject.Edit(1, 2001L, 2, "日志", "库房", "甲", "乙", "丙"));
            // The int 0 passed as form code is checked as 0L on the recorded request below.
            Assert.Equal(2001L, reject.Query(2, 0, 2, "", "", new DateTime(2026, 12, 1), new DateTime(2026, 12, 2), 1).Tables[0].Rows[0]["FormCode"]);
            Assert.Single(reject.IfOrderNoSendBack(2001L).Tables[0].Rows);

            // Requests[1] is Edit, and Take(8) leaves out the trailing @Result output.
            Assert.Equal(new object[] { 1, 2001L, 2, "日志", "库房", "甲", "乙", "丙" }, Server.Requests[1].Parameters.Take(8).Select(p => p.Value));
            Assert.Equal(new object[] { 2, 0L, 2, new DateTime(2026, 12, 1), new DateTime(2026, 12, 2), 1 },
                new[] { "@Index", "@FormCode", "@Status", "@TimeBegin", "@TimeEnd", "@TimeType" }.Select(n => Server.Requests[2][n]));
        }
    }
}
