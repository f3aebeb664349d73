using System;
using System.Collections.Generic;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class OrderBatchTests : StandInTest
    {
        public OrderBatchTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void ABatchIsFoundOrCreatedFilledMovedQueriedAndSent()
        {
            // The @BatchNo output becomes head.BatchNo and feeds every later call.
            Server.Procedure("ProcOrderBatchHeadGetOrCreate", "@HouseCode nvarchar(10), @Status int, @ExpressCompanyID int, @SendHouseSign int, @UpdateMan nvarchar(50), @BatchNo nvarchar(50) output", call => Data.Outputs("@BatchNo", "B20261201"));
            Server.Procedure("ProcOrderBatchHeadEditEx", "@Index int, @BatchNo nvarchar(50), @CreatMan nvarchar(50), @UpdateMan nvarchar(50), @HouseCode nvarchar(10), @ExpressCompanyID int, @Result bit output", call => Data.Outputs("@Result", true));
            // Both detail procedures share one parameter list, so EditDetail and EditDetail2 can
            // be checked with the same detail object.
            foreach (string proc in new[] { "ProcOrderBatchDetailEdit", "ProcOrderBatchDetailEdit2" })
            {
                Server.Procedure(proc, "@Index int, @BatchNo nvarchar(50), @FormCode bigint, @CreatMan nvarchar(50), @UpdateMan nvarchar(50), @Status int, @IP nvarchar(20), @Result bit output", call => Data.Outputs("@Result", true));
            }
            Server.Procedure("ProcOrderBatchMoveBatch", "@ToBatchNo nvarchar(50), @FormCode bigint, @Oper nvarchar(50), @IP nvarchar(20), @RealMove bit, @Result int output", call => Data.Outputs("@Result", 3));
            Server.Procedure("ProcOrderBatchQuery", "@Index int, @BatchNo nvarchar(50), @Status int", call => Data.One("BatchNo", "B20261201"));
            // Each of these answers with a different number, so the First() checks below show
            // which procedure each method calls.
            Server.Procedure("ProcOrderBatchQueryByCondition", "@Index int, @Condition nvarchar(1000)", call => OrderKit.Rows(1));
            Server.Procedure("ProcOrderBatchHeadQueryByConditionEx", "@Index int, @Condition nvarchar(1000)", call => OrderKit.Rows(2));
            Server.Procedure("ProcOrderBatchQueryByOrder", "@Index int, @FormCode bigint, @Oper nvarchar(50)", call => OrderKit.Rows(3));
            Server.Query("JOIN OrderBatchDetail obd(nolock)", call => OrderKit.Rows(2012345));
            Server.Query("SELECT SUM(price) AS Price FROM dbo.OrderForm", call => Data.One("Price", 318.5m));
            // The id list ends with a comma. BatchSent must split it into "101" and "102" without
            // an empty last entry.
            Server.Procedure("ProcOrderFormBatchUpdateStatusSent", "@BatchNo nvarchar(50), @Oper nvarchar(50), @IP nvarchar(20), @Result bit output, @Err nvarchar(500) output, @OrderIds nvarchar(max) output",
                call => Data.Outputs("@Result", true, "@Err", "", "@OrderIds", "101,102,"));
            // A false result with error text should come back as false, with the text in err and
            // ids left null.
            Server.Procedure("ProcOrderBatchPartReceiveSend", "@Index int, @BatchNo nvarchar(50), @HouseCode nvarchar(10), @Oper nvarchar(50), @IP nvarchar(20), @Result bit output, @Err nvarchar(500) output, @OrderIds nvarchar(max) output",
                call => Data.Outputs("@Result", false, "@Err", "批次已封账", "@OrderIds", ""));
            // This text only matches if the quoted list is turned into one parameter per batch
            // number, here @batchNo0 and @batchNo1.
            Server.Query("Update OrderBatchHead set SendMailCount=isnull(SendMailCount,0)+1 where BatchNo in (@batchNo0,@batchNo1)", call => Answer.Affected(2));

            OrderBatch dal = new OrderBatch();
            OrderBatchHead head = new OrderBatchHead { HouseCode = "0101", Status = 0, ExpressCompanyId = 5, SendHouseSign = 1, UpdateMan = "库管", CreatMan = "库管" };
            head.BatchNo = dal.FindOrCreateActiveBatch(head);
            Assert.Equal("B20261201", head.BatchNo);
            Assert.True(dal.EditHead(1, head));
            OrderBatchDetail detail = new OrderBatchDetail { BatchNo = head.BatchNo, FormCode = 2012345, CreatMan = "库管", UpdateMan = "库管", Status = 1, Ip = "10.0.0.1" };
            Assert.True(dal.EditDetail(1, detail));
            Assert.True(dal.EditDetail2(1, detail));
            Assert.Equal(3, dal.MoveOrderToBatch("B2", 2012345, "库管", "10.0.0.1", true));
            Assert.Equal("B20261201", dal.QueryBatch(1, "B20261201", 0).First());
            Assert.Equal(1L, dal.QueryBatchInfoByCondition(1, "Status=0").First());
            Assert.Equal(2L, dal.QueryBatchHeadByCondition(1, "Status=0").First());
            Assert.Equal(3L, dal.QueryEditBatchByOrder(1, 2012345, "库管").First());
            Assert.Equal(2012345L, dal.QueryBatchOrderByBatchNo("B20261201").First());
            Assert.Equal(318.5m, dal.GetOrderBatchPrice("B20261201"));
            // The argument is a quoted, comma-separated list. r[11] shows it sent as the bare
            // values "B1" and "B2".
            dal.UpdateOrderBatchSendMailCount("'B1', 'B2'");

            string err;
            List<string> ids;
            Assert.True(dal.BatchSent("B20261201", "库管", "10.0.0.1", out err, out ids));
            Assert.Equal(new[] { "101", "102" }, ids);
            Assert.False(dal.BatchPartReceive(1, "B20261201", "0101", "库管", "10.0.0.1", out err, out ids));
            Assert.Equal("批次已封账", err);
            Assert.Null(ids);

            // Request order: 0 FindOrCreateActiveBatch, 1 EditHead, 2 EditDetail, 3 EditDetail2, 4
            // MoveOrderToBatch, 5 to 9 the five queries, 10 the price sum, 11 the mail count, 12
            // BatchSent, 13 BatchPartReceive.
            IReadOnlyList<Request> r = Server.Requests;
            // The output @BatchNo is sent in as DBNull after the five input values.
            Assert.Equal(new object[] { "0101", 0, 5, 1, "库管", DBNull.Value }, r[0].Values());
            Assert.Equal(new object[] { 1, "B20261201", "库管", "库管", "0101", 5 }, new[] { r[1]["@Index"], r[1]["@BatchNo"], r[1]["@CreatMan"], r[1]["@UpdateMan"], r[1]["@HouseCode"], r[1]["@ExpressCompanyID"] });
            Assert.Equal(new object[] { 1, "B20261201", 2012345L, "库管", "库管", 1, "10.0.0.1" }, new[] { r[3]["@Index"], r[3]["@BatchNo"], r[3]["@FormCode"], r[3]["@CreatMan"], r[3]["@UpdateMan"], r[3]["@Status"], r[3]["@IP"] });
            Assert.Equal(true, r[4]["@RealMove"]);
            // QueryBatch sends its procedure name in square brackets.
            Assert.Equal("[ProcOrderBatchQuery]", r[5].Text);
            Assert.Equal("B20261201", r[10]["@batchNo"]);
            Assert.Equal(new object[] { "B1", "B2" }, r[11].Values());
            Assert.Equal(new object[] { 1, "B20261201", "0101", "库管", "10.0.0.1" }, new[] { r[13]["@Index"], r[13]["@BatchNo"], r[13]["@HouseCode"], r[13]["@Oper"], r[13]["@IP"] });
        }

        [Fact]
        public void ABatchWithoutPriceCostsNothingAndAnEmptyMailListSendsNothing()
        {
            // A SUM over no rows gives null, and GetOrderBatchPrice must turn that into 0m.
            Server.Query("SELECT SUM(price) AS Price FROM dbo.OrderForm", call => Data.One("Price", null));

            Assert.Equal(0m, new OrderBatch().GetOrderBatchPrice(null));
            // Once blanks and empty quotes are stripped, this list holds no batch number, and no
            // update is sent.
            new OrderBatch().UpdateOrderBatchSendMailCount(" , ''");

            // The only request is the price query, whose null batch number is sent as an empty
            // @batchNo.
            Assert.Single(Server.Requests);
            Assert.Equal("", Server.Requests[0]["@batchNo"]);
        }
    }
}
