using System;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.ThirdExpress;
using Selnotec.ERP.Model.ThirdExpress;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.ThirdExpress
{
    public class OrderExpressTests : StandInTest
    {
        /// <summary>
        /// Leading parameters shared by the plain and paged enquiry procedures; the third test
        /// appends the ones that differ.
        /// </summary>
        private const string Query = "@Index int, @ExpressCompanyID int, @Status nvarchar(20), @FormCode nvarchar(50), @TimeBegin datetime, @TimeEnd datetime, @TimeType nvarchar(20)";

        public OrderExpressTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AThirdPartyDeliveryIsRecordedAndItsStatusChanged()
        {
            Server.Procedure("ProcOrderExpressInsertEx", "@FormCode bigint, @ExpressCode nvarchar(50), @RealWeight decimal(18,2), @VolumeWeight decimal(18,2), @GoalStation nvarchar(50), @SignMan nvarchar(50), @ExpressMan nvarchar(50), @ExpressPhone nvarchar(50), @ExpressRemark nvarchar(200), @GuestRemark nvarchar(200), @RemarkTime datetime, @DealResult nvarchar(200), @OtherRemark nvarchar(200), @IsExcept bit, @Compensate decimal(18,2), @IsReturn bit, @Status int, @DeliverCompleteTime datetime, @Oper nvarchar(50), @IP nvarchar(50), @Result bit output",
                call => new Answer { Outputs = { ["@Result"] = true } });
            // Answers false, so the assert on OrderThirdPartyChangeStatus proves the method
            // returns this output rather than whether the call ran.
            Server.Procedure("ProcOrderThirdPartyChangeStatusEx", "@FormCode bigint, @Status nvarchar(20), @ResortReason nvarchar(50), @RejectReason nvarchar(50), @ResortReasonDesc nvarchar(200), @RejectReasonDesc nvarchar(200), @AcceptType nvarchar(20), @Oper nvarchar(50), @IP nvarchar(50), @Result bit output",
                call => new Answer { Outputs = { ["@Result"] = false } });
            // The form code sits in the query text while the accept type travels as @acceptType,
            // which is checked on requests[2].
            Server.Query("update OrderThirdParty set AcceptType = @acceptType where FormCode = 2001", call => Answer.Affected(1));
            Server.Procedure("ProcAddDispatchOrder", "@FormCode bigint, @DispatchNo nvarchar(50), @UserName nvarchar(50), @IP nvarchar(50)", call => Answer.Affected(1));

            OrderExpress express = new OrderExpress();
            OrderExpressInfo info = new OrderExpressInfo { FormCode = 2001L, ExpressCode = "SF001", RealWeight = 1.5m, IsExcept = true, Status = 3, RemarkTime = new DateTime(2026, 12, 1), DeliverCompleteTime = new DateTime(2026, 12, 2) };
            Assert.True(express.Insert(info, "admin", "10.0.0.1"));
            Assert.False(express.OrderThirdPartyChangeStatus(2001L, "5", "r1", "r2", "d1", "d2", "1", "admin", "10.0.0.1"));
            Assert.True(express.OrderThirdPartyChangeAcceptType(2001L, "2"));
            // Its result is not asserted; only the parameters recorded for it on requests[3] are.
            express.AddDispatchOrderMatch(2001L, "CN01", "admin", "10.0.0.1");

            Request[] requests = Server.Requests.ToArray();
            // Only fields set on info are compared, looked up by parameter name so their position
            // in the procedure does not matter.
            Assert.Equal(new object[] { 2001L, "SF001", 1.5m, true, 3, new DateTime(2026, 12, 2), "admin", "10.0.0.1" },
                new[] { "@FormCode", "@ExpressCode", "@RealWeight", "@IsExcept", "@Status", "@DeliverCompleteTime", "@Oper", "@IP" }.Select(n => requests[0][n]));
            // Take(9) leaves out the trailing @Result output.
            Assert.Equal(new object[] { 2001L, "5", "r1", "r2", "d1", "d2", "1", "admin", "10.0.0.1" }, requests[1].Parameters.Take(9).Select(p => p.Value));
            Assert.Equal("2", requests[2]["@acceptType"]);
            Assert.Equal(new object[] { 2001L, "CN01", "admin", "10.0.0.1" }, requests[3].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void ReportFiguresComeBackFromTheOutputsOfTheReadOnlyDatabase()
        {
            foreach (string name in new[] { "ProcThirdExpressDeliver", "ProcThirdExpressReturnMoney", "ProcThirdExpressReject", "ProcThirdExpressZhiLiu" })
            {
                // The answer echoes the procedure name after its first 16 characters plus the
                // express id, so ProcThirdExpressDeliver with id 3 gives "Deliver3", tying each
                // getter to its own procedure.
                Server.Procedure(name, "@Begin datetime, @End datetime, @ExpressID int, @Result nvarchar(100) output", call => new Answer { Outputs = { ["@Result"] = name.Substring(16) + call["@ExpressID"] } });
            }
            // Both figures come back only as outputs, with no result set.
            Server.Procedure("ProcThirdExpressEarnest", "@ExpressID int, @Earnest decimal(18,2) output, @NoPaid decimal(18,2) output", call => new Answer { Outputs = { ["@Earnest"] = 500m, ["@NoPaid"] = 120.5m } });

            OrderExpress express = new OrderExpress();
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 31);
            Assert.Equal("Deliver3", express.GetDeliver(begin, end, 3));
            Assert.Equal("ReturnMoney3", express.GetReturnMoney(begin, end, 3));
            Assert.Equal("Reject3", express.GetReject(begin, end, 3));
            Assert.Equal("ZhiLiu3", express.GetZhiLiu(begin, end, 3));
            decimal earnest, nopaid;
            express.GetExpressEarnest(3, out earnest, out nopaid);

            Assert.Equal(500m, earnest);
            Assert.Equal(120.5m, nopaid);
            // Requests[0] is GetDeliver, whose first three parameters must be begin, end and the
            // express id.
            Assert.Equal(new object[] { begin, end, 3 }, Server.Requests[0].Parameters.Take(3).Select(p => p.Value));
            // Every report call, including the earnest lookup, must be sent to the database named
            // here.
            Assert.All(Server.Requests, r => Assert.Equal("SelnotecQuery", r.Database));
        }

        [Fact]
        public void EnquiriesAreQueriedPagedExportedAndLogsNamed()
        {
            DataTable orders = Data.Table("FormCode", Data.Row(2001L));
            // This procedure takes @ReplaceType, but OrderThirdPartyResultQuery is called without
            // a value for it, so requests[0] is expected to carry DBNull.
            Server.Procedure("ProcOrderThirdPartyQuery", Query + ", @ReplaceType nvarchar(20)", call => Answer.Rows(orders));
            // The output counts 11 and 2 are what PagingByCondition must hand back through records
            // and pages.
            Server.Procedure("ProcOrderThirdPartyQueryPage", Query + ", @ReplaceType int, @Province nvarchar(50), @City nvarchar(50), @Area nvarchar(50), @PageSize int, @PageNo int, @Records int output, @Pages int output",
                call => new Answer { Tables = { orders }, Outputs = { ["@Records"] = 11, ["@Pages"] = 2 } });
            // Three lookups share the same two-parameter signature and the same one-row answer.
            foreach (string name in new[] { "ProcOrderThirdPartyShowLogEx", "ProcOrderDispatchingSearch", "ProcOrderThirdPartyIsInStore" })
            {
                Server.Procedure(name, "@Index int, @FormCode bigint", call => Answer.Rows(orders));
            }
            Server.Procedure("ProcOrderThirdPartyDispatchingSearch", "@FormCode bigint", call => Answer.Rows(orders));
            // Four raw status names; ListByFormCode must turn each into a longer label with the
            // raw name in parentheses.
            Server.Query("FROM OrderThirdPartylog(nolock) ot", call => Answer.Rows(Data.Table("StatusName", Data.Row("待接收"), Data.Row("已接收"), Data.Row("妥投"), Data.Row("拒收"))));
            Server.Query("Where ec1.CompanyName like '%如风达%'", call => Data.One("expressCompanyId", 31));

            OrderExpress express = new OrderExpress();
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 31);
            int records, pages;
            Assert.Single(express.OrderThirdPartyResultQuery(1, 3, "1", "", begin, end, "1").Tables[0].Rows);
            Assert.Single(express.OrderThirdPartyResulExport(1, 3, "1", "", begin, end, "1", "2").Tables[0].Rows);
            // Recorded as requests[2]; here @ReplaceType is int, so the 2 is checked as an int,
            // unlike the string "2" the export sends.
            Assert.Single(express.PagingByCondition(1, 3, "1", "", begin, end, "1", 2, "广东", "深圳市", "南山区", 10, 2, out records, out pages).Tables[0].Rows);
            Assert.Equal(new[] { 11, 2 }, new[] { records, pages });
            Assert.All(new[] { express.ShowLog(1, 2001L), express.OrderDispatchingSearch(1, 2001L), express.OrderThirdPartyIsInStore(1, 2001L), express.GetOrderThirdPartyDispatchingStatusList(2001L) },
                ds => Assert.Equal(2001L, ds.Tables[0].Rows[0]["FormCode"]));
            // Each label keeps its raw name in parentheses, so "妥投" comes back as "送达成功(妥投)", in
            // the order the rows were given.
            Assert.Equal(new object[] { "已出库，未配送(待接收)", "已入站，等待配送(已接收)", "送达成功(妥投)", "拒收(拒收)" }, express.ListByFormCode(2001L).Rows.Cast<DataRow>().Select(r => r["StatusName"]));
            Assert.Equal(31, express.GetBelongLikeWindGoExpressCompanyId().Rows[0][0]);

            // Requests follow call order: 0 is the enquiry, 1 the export, 2 paging, 3 to 6 the
            // four lookups, 7 the log list and 8 the company id.
            Assert.Equal(DBNull.Value, Server.Requests[0]["@ReplaceType"]);
            Assert.Equal("2", Server.Requests[1]["@ReplaceType"]);
            Assert.Equal(new object[] { 2, "广东", "深圳市", "南山区", 10, 2 }, new[] { "@ReplaceType", "@Province", "@City", "@Area", "@PageSize", "@PageNo" }.Select(n => Server.Requests[2][n]));
            // ListByFormCode puts the form code into the SQL text as formCode=2001 rather than
            // sending it as a parameter.
            Assert.Contains("formCode=2001", Server.Requests[7].Text);
        }
    }
}
