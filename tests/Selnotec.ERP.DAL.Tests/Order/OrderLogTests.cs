/*
 * Checks that OrderLog writes a single log through ProcOrderLogInsertSub and writes all logs of an
 * order as one batched INSERT statement. It also checks that an order with no logs sends nothing,
 * and that logs are read back through ProcOrderLogSelectByFormCode. The assertions read
 * Server.Requests by position, so the order of the calls below fixes which request each index
 * means.
 */
using System.Collections.Generic;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class OrderLogTests : StandInTest
    {
        public OrderLogTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void AddWritesOneLogOrAllLogsOfAnOrderAndListReadsThem()
        {
            Server.Procedure("ProcOrderLogInsertSub", "@FormCode bigint, @Operater nvarchar(50), @IP nvarchar(50), @LogTxt nvarchar(500)", call => Answer.Affected(1));
            Server.Query("INSERT INTO OrderLog(FormCode,Operater,IP,LogTxt,LogTime,StatusID,LogType)", call => Answer.Affected(2));
            Server.Procedure("ProcOrderLogSelectByFormCode", "@FormCode bigint", call => Data.One("LogTxt", "审核"));

            OrderLog dal = new OrderLog();
            dal.Add(2012345, "客服A", "10.0.0.1", "审核");
            OrderInfo order = new OrderInfo { Id = 2012345, Logs = new List<OrderLogInfo>
            {
                new OrderLogInfo { Oper = "客服A", Ip = "10.0.0.1", LogTxt = "改地址", LogType = 2 },
                new OrderLogInfo { Oper = null, Ip = "10.0.0.2", LogTxt = "改电话", LogType = 3 }
            } };
            dal.Add(order);
            // Logs is left unset on this order, and the total of three requests asserted below
            // shows this call sends no request at all.
            dal.Add(new OrderInfo { Id = 1 });

            Assert.Equal("审核", dal.ListByFormCode(2012345).Tables[0].Rows[0]["LogTxt"]);
            Assert.Equal(new object[] { 2012345L, "客服A", "10.0.0.1", "审核" }, Server.Requests[0].Values());
            Request batch = Server.Requests[1];
            Assert.Contains("select @status=Status from OrderForm where FormCode=@FormCode", batch.Text);
            // The second log's LogType 3 goes into the text as a literal, its LogTxt as the
            // numbered parameter @LogTxt1, and its status comes from the variable filled by the
            // select on OrderForm.
            Assert.Contains("@LogTxt1,getdate(),@status,'3')", batch.Text);
            // The form code is sent once, then Oper, Ip and LogTxt for each log: 1 + 3 + 3 = 7
            // values. The null Oper of the second log arrives as an empty string.
            Assert.Equal(new object[] { 2012345L, "客服A", "10.0.0.1", "改地址", "", "10.0.0.2", "改电话" }, batch.Values());
            Assert.Equal(3, Server.Requests.Count);
            Assert.Equal(2012345L, Server.Requests[2]["@FormCode"]);
        }
    }
}
