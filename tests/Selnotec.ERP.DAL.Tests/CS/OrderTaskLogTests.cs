/*
 * Checks the order task log data access class. It writes a log through one procedure and reads a
 * task's logs through another. It updates the task's title and reply count with plain update
 * statements. The asserts compare the mapped log objects and the four recorded requests, in call
 * order.
 */
using System;
using System.Linq;
using Selnotec.ERP.DAL.CS;
using Selnotec.ERP.Model.CS;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.CS
{
    public class OrderTaskLogTests : StandInTest
    {
        public OrderTaskLogTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void LogsAreWrittenAndListedForTheirTaskAndTheTaskTitleAndReplyCountUpdated()
        {
            Server.Procedure("ProcOrderTaskLogInsert", "@TaskID bigint, @Oper nvarchar(20), @DeliverTo nvarchar(20), @ActionDesp nvarchar(200), @Comment nvarchar(1000)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderTaskLogSelectByTaskID", "@TaskID bigint", call => Answer.Rows(Data.Table("LogID,ActionDesp,Comment,DeliverTo,Oper,OperName,LogTime",
                Data.Row(11L, "回复", "已联系", "E002", "E001", "张三", new DateTime(2026, 12, 1, 9, 30, 0)), Data.Row(12L, "关闭", null, null, "E001", null, new DateTime(2026, 12, 2)))));
            Server.Query("update OrderTask set Title1=@Title", call => Answer.Affected(1));
            Server.Query("update OrderTask set ReplyCount=ReplyCount+1", call => Answer.Affected(1));
            var dal = new OrderTaskLog();

            // WorkID is a string here, but it is expected to reach @TaskID as the long 500, and
            // the null comment is expected to be sent as DBNull.Value.
            dal.Insert(new CSWorkLogInfo { WorkID = "500", Oper = "E001", DeliverTo = "E002", ActionDescription = "回复", Comment = null });
            var logs = dal.ListByTaskID(500);
            dal.UpdateTile("500", null);
            dal.UpdateReplyCount("500");

            Assert.Equal(new object[] { 11L, "回复", "已联系", "E002", "张三", new DateTime(2026, 12, 1, 9, 30, 0), "500" }, new object[] { logs[0].LogID, logs[0].ActionDescription, logs[0].Comment, logs[0].DeliverTo, logs[0].OperName, logs[0].LogTime, logs[0].WorkID });
            // The second row's null Comment, DeliverTo and OperName columns come back as empty
            // strings on the log object.
            Assert.Equal(new[] { "", "", "" }, new[] { logs[1].Comment, logs[1].DeliverTo, logs[1].OperName });
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { 500L, "E001", "E002", "回复", DBNull.Value }, r[0].Parameters.Select(p => p.Value));
            Assert.Equal(500L, r[1]["@TaskID"]);
            // UpdateTile turns a null title into an empty string, and both updates pass the task
            // id on as the string they were given.
            Assert.Equal(new object[] { "", "500", "500" }, new[] { r[2]["@Title"], r[2]["@TaskID"], r[3]["@TaskID"] });
        }
    }
}
