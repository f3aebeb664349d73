/*
 * Exercises OrderThirdPartyData against a scripted SQL Server. Each test registers procedures or
 * text-query fragments on Server, each with a handler that shapes the reply, then calls the
 * data-access methods. It then reads Server.Requests to check which command ran, which values it
 * carried in slot order, and how outputs and transactions came back. Most procedure handlers use
 * Named, which echoes the command text as a one-row table and sets fixed outputs, so a returned
 * DataSet names the procedure that produced it and every paged call reports 12 records and 2
 * pages. Request indexes in the assertions rely on each data-access call issuing exactly one
 * command, in call order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.DMS;
using Selnotec.ERP.Model.DMS_WEB;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.DMS
{
    public class OrderThirdPartyDataTests : StandInTest
    {
        /// <summary>
        /// Passes the shared fixture to the base class, which supplies the Server that every test
        /// below registers on and inspects.
        /// </summary>
        public OrderThirdPartyDataTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// One fixed day is used for every date argument, so date values can be compared exactly
        /// against what the server received.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 1);
        private const string Page = "@PageSize int, @PageNo int, @records int output, @pages int output";
        /// <summary>
        /// Leading slots shared by the out-station procedures, with Page appended for the paged
        /// ones; values are expected to arrive in this slot order.
        /// </summary>
        private const string OutStation = "@Index int, @ExpressCompanyID int, @Status nvarchar(20), @FormCodeStr nvarchar(30), @TimeBegin datetime, @TimeEnd datetime, @UseTime bit, @OrderStatus int, @DeliverMan nvarchar(20)";

        private static Answer Named(Call call)
        {
            return new Answer { Tables = { Data.Table("Name", Data.Row(call.Text)) }, Outputs = { ["@records"] = 12, ["@pages"] = 2, ["@Rs"] = 1, ["@FormCodeReturn"] = "9003" } };
        }

        /// <summary>
        /// Reads the echoed command text back out of a returned DataSet, so a test can tell which
        /// procedure a method chose.
        /// </summary>
        private static object Name(DataSet set)
        {
            return set.Tables[0].Rows[0]["Name"];
        }

        [Fact]
        public void EditingReportsTheCodesNotReceivedAndLogImportCommitsAllOrNothing()
        {
            // Empty signature, so the edit's values are checked only by position, from the first
            // nine parameters it sends.
            Server.Procedure("ProcDMSOrderThirdPartyEditEx3", "", Named);
            // The log insert fails with SQL error 8152 for one particular log text and otherwise
            // reports one affected row, which lets the second import fail on its second row.
            Server.Procedure("ProcOrderThirdPartyLogInsert", "@FormCode bigint, @Operater nvarchar(20), @IP nvarchar(30), @LogTxt nvarchar(500), @LogTime datetime, @Status int, @LogType int",
                call => "坏".Equals(call["@LogTxt"]) ? Answer.Fail(8152, "String or binary data would be truncated.") : Answer.Affected(1));
            var dal = new OrderThirdPartyData();
            var logs = new List<OrderThirdPartyLog>
            {
                new OrderThirdPartyLog { FormCode = 9001, Operater = "u1", IP = "ip", LogTxt = "签收", LogTime = Day, Status = 3, LogType = 2 },
                new OrderThirdPartyLog { FormCode = 9002, Operater = "u1", IP = "ip", LogTxt = "拒收", LogTime = Day, Status = 5, LogType = 2 }
            };

            // Request 0; notReceived is filled from Named's @FormCodeReturn output.
            Assert.True(dal.OrderThirdPartyEdit(0, "9001,9002,9003", 12, "3", "2", "u1", "ip", "R1", "R2", out string notReceived));
            // Requests 1 and 2: both rows insert and the import commits.
            Assert.True(dal.OrderThirdPartyLogBatchImport(logs));
            // Puts the second row onto the failing branch of the insert handler for the next
            // import.
            logs[1].LogTxt = "坏";
            // Requests 3 and 4: the first insert succeeds, the second raises, and the SqlException
            // reaches the caller.
            Assert.Throws<SqlException>(() => dal.OrderThirdPartyLogBatchImport(logs));

            Assert.Equal("9003", notReceived);
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { 0, "9001,9002,9003", 12, "3", "2", "u1", "ip", "R1", "R2" }, r[0].Parameters.Take(9).Select(p => p.Value));
            // The form code arrives as 9001L to fit the bigint slot; the other values follow the
            // declared slot order.
            Assert.Equal(new object[] { 9001L, "u1", "ip", "签收", Day, 3, 2 }, r[1].Parameters.Select(p => p.Value));
            Assert.Equal(9002L, r[2]["@FormCode"]);
            // Outcomes of requests 1 to 4: the good import commits both inserts, and the failing
            // import rolls back the insert that succeeded as well as the one that failed.
            Assert.Equal(new[] { TransactionOutcome.Committed, TransactionOutcome.Committed, TransactionOutcome.RolledBack, TransactionOutcome.RolledBack }, r.Skip(1).Select(x => x.Outcome));
            // Both inserts of one import run in the same transaction rather than each committing
            // alone.
            Assert.Equal(r[1].TransactionId, r[2].TransactionId);
        }

        /// <summary>
        /// Checks that the order kind (0 Normal, 1 Exchange, 2 Back) picks the procedure family and
        /// the station-type argument picks the plain, Ex or SubStation variant.
        /// </summary>
        [Fact]
        public void PagedQueriesPickTheProcedureByOrderKindAndStationTypeAndReturnTheCounts()
        {
            string[] kinds = { "Normal", "Exchange", "Back" };
            foreach (string kind in kinds)
            {
                // The overload without a station type calls the bare name; station type 0 adds Ex
                // and station type 1 adds SubStation.
                foreach (string suffix in new[] { "", "Ex", "SubStation" })
                {
                    Server.Procedure("ProcDMSQuery" + kind + "Order" + suffix, "", Named);
                }
                // The result-query family has only the Ex and SubStation variants, for station
                // types 0 and 1.
                Server.Procedure("ProcDMSOrderThirdPartyWeb" + kind + "OrderQueryEx", "", Named);
                Server.Procedure("ProcDMSOrderThirdPartyWeb" + kind + "OrderQuerySubStation", "", Named);
            }
            var dal = new OrderThirdPartyData();
            var names = new List<object>();
            int total = 0;

            for (int kind = 0; kind < 3; kind++)
            {
                // For kind 0 this is Request 0, checked below; its records and pages are summed at
                // once because the following calls overwrite them.
                names.Add(Name(dal.OrderThirdPartyQuery(1, 12, "3", "9001", Day, Day.AddDays(1), kind, "广东", "深圳市", "H1", 20, 2, out int records, out int pages)));
                total += records + pages;
                names.Add(Name(dal.OrderThirdPartyQuery(1, 12, "3", "9001", Day, Day.AddDays(1), kind, "广东", "深圳市", "H1", 0, 20, 2, out records, out pages)));
                names.Add(Name(dal.OrderThirdPartyQuery(1, 12, "3", "9001", Day, Day.AddDays(1), kind, "广东", "深圳市", "H1", 1, 20, 2, out records, out pages)));
                // ResultQuery takes the order kind as a string, so kind.ToString() gives "0", "1"
                // or "2"; for kind 0 this call is Request 3.
                names.Add(Name(dal.OrderThirdPartyResultQuery(1, 12, "3", "9001", Day, Day.AddDays(1), "1", kind.ToString(), "广东", "深圳市", "H1", "0", 0, 20, 2, out records, out pages)));
                names.Add(Name(dal.OrderThirdPartyResultQuery(1, 12, "3", "9001", Day, Day.AddDays(1), "1", kind.ToString(), "广东", "深圳市", "H1", "0", 1, 20, 2, out records, out pages)));
                // Only the first and last call of each round are summed: 3 kinds times 2 sums of
                // 12 + 2 gives 6 * 14 = 84.
                total += records + pages;
            }

            Assert.Equal(kinds.SelectMany(k => new[] { "ProcDMSQuery" + k + "Order", "ProcDMSQuery" + k + "OrderEx", "ProcDMSQuery" + k + "OrderSubStation", "ProcDMSOrderThirdPartyWeb" + k + "OrderQueryEx", "ProcDMSOrderThirdPartyWeb" + k + "OrderQuerySubStation" }), names);
            Assert.Equal(6 * 14, total);
            // The kind argument 0 is not among these eleven values; it only selects the procedure,
            // and the values run from index to page number.
            Assert.Equal(new object[] { 1, 12, "3", "9001", Day, Day.AddDays(1), "广东", "深圳市", "H1", 20, 2 }, Server.Requests[0].Parameters.Take(11).Select(p => p.Value));
            // Request 3 is the Normal result query with station type 0; its values are read by
            // name, including the "0" passed for @CachOnDeliveryType.
            Assert.Equal(new object[] { "1", "广东", "H1", "0", 20, 2 }, new[] { "@TimeType", "@Province", "@HouseCode", "@CachOnDeliveryType", "@PageSize", "@pageNo" }.Select(n => Server.Requests[3][n]));
        }

        [Fact]
        public void DiscoveredProceduresTakeTheirValuesInSlotOrderAndHandBackTheirOutputs()
        {
            foreach (string name in new[] { "ProcDMSOrderThirdPartyPrint", "ProcDMSOrderThirdPartyBatchPrint", "ProcDMSOrderThirdPartyBatchReceive" })
            {
                // Print, batch print and batch receive share one signature; their bool results
                // come from the @Rs output that Named sets to 1.
                Server.Procedure(name, "@Index int, @FormCode nvarchar(3000), @ExpressCompanyID int, @Oper nvarchar(20), @Ip nvarchar(30), @Rs bit output", Named);
            }
            // Leading slots shared by the two paged accept queries; Page supplies the rest.
            const string accept = "@Index int, @ExpressCompanyID int, @Status nvarchar(20), @FormCodeStr nvarchar(30), @OrderStatus int, ";
            Server.Procedure("ProcDMSOrderThirdPartyQueryEx", "@Index int, @ExpressCompanyID int, @Status nvarchar(20), @FormCodeStr nvarchar(30), @TimeBegin datetime, @TimeEnd datetime, @ReplaceType int", Named);
            Server.Procedure("ProcDMSOrderThirdPartyWebQueryEx", "@Index int, @ExpressCompanyID int, @Status nvarchar(20), @FormCodeStr nvarchar(30), @TimeBegin datetime, @TimeEnd datetime, @TimeType nvarchar(20), @ReplaceType nvarchar(20)", Named);
            Server.Procedure("ProcDMSOrderAcceptThirdPartyPageQuery", accept + Page, Named);
            Server.Procedure("ProcDMSOrderAcceptThirdPartyPageQueryByEnterStationEx", accept + Page, Named);
            Server.Procedure("ProcDMSOrderAcceptThirdPartyALLQueryEntered", "@ExpressCompanyID int, @Status nvarchar(20), @FormCodeStr nvarchar(30), @OrderStatus int", Named);
            Server.Procedure("ProcDMSOrderAcceptThirdPartyPageQueryAllocateByCondition", "@ExpressCompanyID int, @Status nvarchar(20), @FormCodeStr nvarchar(30), @OrderStatus int, @StartTime datetime, @EndTime datetime, @DeliverManId nvarchar(20)", Named);
            // The return-time paged procedure has no DMS prefix, and the sent check below requires
            // the data layer to call it by exactly that name.
            foreach (string name in new[] { "ProcDMSOrderPagingOutStaion", "ProcDMSOrderPagingOutStaionByDeliveredTime", "ProcOrderPagingOutStaionByReturnTime", "ProcDMSOrderPagingOutStaionByReturnTimeResort" })
            {
                Server.Procedure(name, OutStation + ", " + Page, Named);
            }
            Server.Procedure("ProcDMSOrderAllOutStaionByDeliveredTime", OutStation, Named);
            Server.Procedure("ProcDMSOrderAllOutStaion", OutStation, Named);
            // Daily detail and sum take @Date before @StationID, the reverse of the data-layer
            // methods' argument order, so the values sent read (Day, 12).
            Server.Procedure("ProcOrderThirdPartyRecodeDailyByStationIDJob2", "@Date datetime, @StationID int", Named);
            Server.Procedure("ProcOrderThirdPartySumDailyByStationID", "@Date datetime, @StationID int", Named);
            // Two outputs: @FormCodeReturn fills ReturnThirdPartyEdit's notReceived argument and
            // @Rs gives its result.
            Server.Procedure("ProcDMSReturnThirdPartyEditEx", "@Index int, @FormCodeList nvarchar(3000), @ExpressCompanyID int, @StatusNew nvarchar(20), @StatusOld nvarchar(20), @Oper nvarchar(20), @Ip nvarchar(30), @DeliverMan nvarchar(20), @RejectReason nvarchar(200), @ResortReason nvarchar(200), @RejectReasonDesc nvarchar(200), @ResortReasonDesc nvarchar(200), @AcceptType nvarchar(20), @FormCodeReturn nvarchar(3000) output, @Rs bit output", Named);
            Server.Procedure("ProcOrderThirdPartyTransferStationEx", "@FormCode bigint, @OpStatus nvarchar(20), @TransferToStation int, @TransferReason nvarchar(200), @Oper nvarchar(20), @Ip nvarchar(30), @Rs bit output", Named);
            Server.Procedure("ProcDMSOrderBatchSendMailQuery", "@ExpressCompanyID int, @Condition nvarchar(4000), @Type int", Named);
            Server.Procedure("ProcOrderThirdPartyRecodeDailyJob", "@Date datetime, @Rs bit output", Named);
            // Slot list shared by the sub-station insert and edit, which differ only in the
            // leading id slot.
            const string station = "@CompanyName nvarchar(50), @CompanyAllName nvarchar(100), @LinkName nvarchar(20), @PostCode nvarchar(10), @Tel nvarchar(30), @Email nvarchar(50), @Province nvarchar(20), @City nvarchar(20), @Address nvarchar(200), @UserID nvarchar(20), @PassWord nvarchar(50), @Oper nvarchar(20), @Rs int output";
            Server.Procedure("ProcSubStationInsert", "@ExpressCompanyID int, " + station, Named);
            Server.Procedure("ProcSubStationEdit", "@SubExpressCompanyID int, " + station, Named);
            Server.Procedure("ProcSubExpressCompanyDel", "@SubExpressCompanyID int, @Rs int output", Named);
            Server.Procedure("ProcDeliveryManInsert", "@ExpressCompanyID int, @DeliveryManName nvarchar(20), @Sex int, @Tel nvarchar(30), @Email nvarchar(50), @Type int, @Oper nvarchar(20), @Rs int output", Named);
            Server.Procedure("ProcDeliveryManEdit", "@DeliveryManID int, @DeliveryManName nvarchar(20), @Tel nvarchar(30), @Email nvarchar(50), @Sex int, @Oper nvarchar(20), @Rs int output", Named);
            Server.Procedure("ProcDeliveryManDel", "@DeliveryManID int, @Rs int output", Named);
            Server.Procedure("ProcOrderThirdPartyShowLogSubStation", "@Index int, @FormCode bigint, @ExpressCompanyID int", Named);
            Server.Procedure("ProcSearchOrdersByCondition", "@Condition nvarchar(4000), " + Page, Named);
            // This handler returns only @Result true and no table, so SetStation's true result can
            // only come from that output.
            Server.Procedure("ProcOrderFormUpdateStationEx", "@FormCode bigint, @StationID int, @Log nvarchar(200), @Oper nvarchar(50), @IP nvarchar(20), @IsDelivered bit, @Result bit output", call => new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcOrderFormSearchNoPassEx", "@FormCode bigint, @StationID int, @Log nvarchar(200), @Oper nvarchar(20), @Ip nvarchar(30), @IsDelivered bit, @Rs bit output", Named);
            // Empty signatures for the two list binders and the rejection; their values are still
            // checked below by position.
            Server.Procedure("ProcSubStationInfo", "", Named);
            Server.Procedure("ProcDeliveryManInfo", "", Named);
            Server.Procedure("ProcAcceptRejection", "", Named);
            var dal = new OrderThirdPartyData();
            var counts = new List<int>();
            // Records each paged call's records plus pages, which should be 12 + 2 = 14; the
            // lambda returns null only to fit the Func type.
            Func<int, int, DataSet> paged = (x, y) => { counts.Add(x + y); return null; };

            // Each result comes from the @Rs output that Named sets to 1.
            Assert.Equal(new[] { true, true, true }, new[] { dal.OrderThirdPartyPrint(1, "9001", 12, "u1", "ip"), dal.OrderThirdPartyBatchPrint(1, "9001,9002", 12, "u1", "ip"), dal.OrderThirdPartyBatchReceive(1, "9001", 12, "u1", "ip") });
            // The seven-argument overload calls the single QueryEx procedure rather than a
            // per-kind one, and its trailing 2 fills the @ReplaceType slot.
            Assert.Equal("ProcDMSOrderThirdPartyQueryEx", Name(dal.OrderThirdPartyQuery(1, 12, "3", "9001", Day, Day, 2)));
            Assert.Equal("ProcDMSOrderThirdPartyWebQueryEx", Name(dal.OrderThirdPartyResultQuery(1, 12, "3", "9001", Day, Day, "1", "2")));
            int records, pages;
            // Each paged call is followed by paged(...) to capture its outputs; nine such pairs
            // are checked against counts.
            dal.OrderAcceptThirdPartyPageQuery(1, 12, "3", "9001", 5, 20, 2, out records, out pages); paged(records, pages);
            // The by-enter-station method calls the Ex procedure, as the sent check below
            // confirms.
            dal.OrderAcceptThirdPartyPageQueryByEnterStation(1, 12, "3", "9001", 5, 20, 2, out records, out pages); paged(records, pages);
            dal.OrderAcceptThirdPartyAllQueryEntered(12, "3", "9001", 5);
            dal.OrderAcceptThirdPartyPageQueryAllocateByCondition(12, "3", "9001", 5, Day, Day.AddDays(1), "E001");
            dal.DMSOrderPagingOutStaion(1, 12, "3", "9001", Day, Day, true, 5, "E001", 20, 2, out records, out pages); paged(records, pages);
            dal.DMSOrderPagingOutStaionByDeliveredTime(1, 12, "3", "9001", Day, Day, true, 5, "E001", 20, 2, out records, out pages); paged(records, pages);
            dal.DMSOrderAllOutStaionByDeliveredTime(1, 12, "3", "9001", Day, Day, false, 5, "E001");
            dal.DMSOrderPagingOutStaionByReturnTime(1, 12, "3", "9001", Day, Day, true, 5, "E001", 20, 2, out records, out pages); paged(records, pages);
            dal.DMSOrderPagingOutStaionByReturnTimeResort(1, 12, "3", "9001", Day, Day, true, 5, "E001", 20, 2, out records, out pages); paged(records, pages);
            dal.DMSOrderAllOutStaion(1, 12, "3", "9001", Day, Day, false, 5, "E001");
            // Both methods take the station id first and the day second; the procedures receive
            // them the other way round.
            dal.DMSPostedDailyDetail(12, Day);
            dal.DMSPostedDailySum(12, Day);
            // notReceived comes back from @FormCodeReturn as "9003"; the result comes from @Rs.
            Assert.True(dal.ReturnThirdPartyEdit(1, "A1", 12, "3", "2", "u1", "ip", "E001", "R1", "R2", "拒", "滞", "2", out string notReceived));
            Assert.True(dal.TransferStation(9001, "8", 13, "远", "u1", "ip"));
            // Returns a DataTable rather than a DataSet, so the echoed name is read from it
            // directly.
            Assert.Equal("ProcDMSOrderBatchSendMailQuery", dal.DmsOrderBatchQuery(12, "x", 1).Rows[0]["Name"]);
            Assert.True(dal.DMSPostedDailyDetailAndSum(Day));
            // Ten values, all 1: each add, edit and delete returns the @Rs output, and the
            // sub-station calls also hand it back through their out arguments; man is reused by
            // all three delivery-man calls, and only its last value, from the delete, is listed.
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, new[]
            {
                dal.AddSubStationInfo(12, "分站", "分站全称", "李四", "518000", "0755", "a@b", "广东", "深圳市", "路", "u9", "pw", "u1", out int added), added,
                dal.EditSubStationInfo(21, "分站", "分站全称", "李四", "518000", "0755", "a@b", "广东", "深圳市", "路", "u9", "pw", "u1", out int edited), edited,
                dal.DelSubStationInfo(21, out int deleted), deleted,
                dal.AddDeliveryManInfo(12, "王五", 1, "139", "c@d", 0, "u1", out int man), dal.EditDeliveryManInfo(31, "王五", "139", "c@d", 1, "u1", out man), dal.DelDeliveryManInfo(31, out man), man
            });
            // Calls the sub-station log procedure, with the form code sent as a long, as checked
            // below.
            dal.OrderThirdPartyQueryByFormCode(1, 9001, 12);
            dal.SearchOrderByCondition("1=1", 20, 2, out records, out pages); paged(records, pages);
            Assert.True(dal.SetStation(9001, 13, "转站", "u1", "ip", true));
            Assert.True(dal.SearchOrderNoPass(9001, 13, "不通过", "u1", "ip", false));
            dal.BindSubStationList(12, 1, 21, 20, 2, out records, out pages); paged(records, pages);
            dal.BindDeliveryManList(12, "1", 0, "王", 20, 2, out records, out pages); paged(records, pages);
            // Sends the code string unchanged as the rejection's only value.
            dal.OrderThirdPartyReject("9001");

            // Nine paged calls, each reporting 12 records and 2 pages.
            Assert.Equal(Enumerable.Repeat(14, 9), counts);
            Assert.Equal("9003", notReceived);
            Request[] r = Server.Requests.ToArray();
            // Finds the first request for a procedure, ignoring square brackets around its name,
            // and returns its first n values in slot order.
            Func<string, int, object[]> sent = (name, n) => r.First(x => x.Text.Trim('[', ']') == name).Parameters.Take(n).Select(p => p.Value).ToArray();
            Assert.Equal(new object[] { 1, "9001,9002", 12, "u1", "ip" }, sent("ProcDMSOrderThirdPartyBatchPrint", 5));
            Assert.Equal(new object[] { 1, 12, "3", "9001", Day, Day, 2 }, sent("ProcDMSOrderThirdPartyQueryEx", 7));
            Assert.Equal(new object[] { 1, 12, "3", "9001", Day, Day, "1", "2" }, sent("ProcDMSOrderThirdPartyWebQueryEx", 8));
            Assert.Equal(new object[] { 1, 12, "3", "9001", 5, 20, 2 }, sent("ProcDMSOrderAcceptThirdPartyPageQueryByEnterStationEx", 7));
            Assert.Equal(new object[] { 12, "3", "9001", 5, Day, Day.AddDays(1), "E001" }, sent("ProcDMSOrderAcceptThirdPartyPageQueryAllocateByCondition", 7));
            Assert.Equal(new object[] { 1, 12, "3", "9001", Day, Day, true, 5, "E001", 20, 2 }, sent("ProcOrderPagingOutStaionByReturnTime", 11));
            // The swap noted above: date first, then station.
            Assert.Equal(new object[] { Day, 12 }, sent("ProcOrderThirdPartySumDailyByStationID", 2));
            Assert.Equal(new object[] { 1, "A1", 12, "3", "2", "u1", "ip", "E001", "R1", "R2", "拒", "滞", "2" }, sent("ProcDMSReturnThirdPartyEditEx", 13));
            // The form code is sent as a long for the bigint slot; the status stays a string.
            Assert.Equal(new object[] { 9001L, "8", 13, "远", "u1", "ip" }, sent("ProcOrderThirdPartyTransferStationEx", 6));
            Assert.Equal(new object[] { 21, "分站", "分站全称", "李四", "518000", "0755", "a@b", "广东", "深圳市", "路", "u9", "pw", "u1" }, sent("ProcSubStationEdit", 13));
            Assert.Equal(new object[] { 12, "王五", 1, "139", "c@d", 0, "u1" }, sent("ProcDeliveryManInsert", 7));
            Assert.Equal(new object[] { 31, "王五", "139", "c@d", 1, "u1" }, sent("ProcDeliveryManEdit", 6));
            Assert.Equal(new object[] { 1, 9001L, 12 }, sent("ProcOrderThirdPartyShowLogSubStation", 3));
            Assert.Equal(new object[] { 9001L, 13, "不通过", "u1", "ip", false }, sent("ProcOrderFormSearchNoPassEx", 6));
            // The list binder sends the name filter before the integer argument, although the
            // method takes the integer first.
            Assert.Equal(new object[] { 12, "1", "王", 0, 20, 2 }, sent("ProcDeliveryManInfo", 6));
            Assert.Equal(new object[] { "9001" }, sent("ProcAcceptRejection", 1));
        }

        /// <summary>
        /// Checks the text queries: empty replies give the defaults (false, "" and null), filled
        /// replies are read back, and station type, form code 0 and null arguments each change the
        /// SQL text or its parameters.
        /// </summary>
        [Fact]
        public void TextQueriesFollowTheirBranchesAndDefaults()
        {
            // Handlers read scalar and status when they run, not when they are registered, so
            // reassigning these variables below changes the replies to later calls.
            object scalar = null;
            DataTable status = Data.Table("Status,StatusName");
            // Queries are matched by a fragment of their text; while scalar is null, the reply
            // holds no rows.
            Server.Query("SELECT 1 FROM OrderThirdParty otp", call => scalar == null ? Answer.Empty : Answer.Scalar(scalar));
            Server.Query("select replaceType from orderThirdParty", call => scalar == null ? Answer.Empty : Answer.Scalar(scalar));
            // Here a missing value gives an empty Status table instead of an empty reply.
            Server.Query("SELECT Status FROM OrderThirdParty where FormCode=@FormCode", call => Answer.Rows(scalar == null ? Data.Table("Status") : Data.Table("Status", Data.Row(scalar))));
            Server.Query("SELECT * FROM OrderThirdParty where FormCode=@FormCode", call => Data.One("FormCode", 9001L));
            Server.Query("select a.* from OrderThirdPartyLog a", call => Answer.Rows(Data.Table("FormCode")));
            Server.Query("sc.CodeType='配送管理系统订单状态'", call => Answer.Rows(status));
            Server.Query("from OrderThirdPartyStationCheck(nolock) otpsc", call => Data.One("FormCode", 9001L));
            Server.Query("Update StationDailyOrderPrice set FinanceStatus=", call => Answer.Affected(1));
            var dal = new OrderThirdPartyData();

            // First pass with no data: every entry is false because the methods return false, "",
            // null and "".
            bool[] empty = { dal.isReturn(9001), dal.GetDMSReplaceType(9001) != "", dal.GetOrderThirdPartyStatus("9001") != null, dal.GetOrderThirdPartyStatusName(9001) != "" };
            // Second pass: the scalar becomes 1 and the status row has a null name.
            scalar = 1;
            status = Data.Table("Status,StatusName", Data.Row(3, DBNull.Value));
            // The scalar 1 reads back as true, "1" and "1", and a DBNull status name becomes "".
            bool[] found = { dal.isReturn(9001), dal.GetDMSReplaceType(9001) == "1", dal.GetOrderThirdPartyStatus("9001") == "1", dal.GetOrderThirdPartyStatusName(9001) == "" };
            status = Data.Table("Status,StatusName", Data.Row(3, "已签收"));
            Assert.Equal("已签收", dal.GetOrderThirdPartyStatusName(9001));
            // Existence is true for both station types because the station-check reply always has
            // a row; every log search sees the empty FormCode table and finds no rows.
            Assert.Equal(new[] { true, true, false, false, false }, new[] { dal.OrderThirdPartyFormCodeExist(9001, 12, 0), dal.OrderThirdPartyFormCodeExist(9001, 21, 1), dal.OrderThirdPartyLogSearch(9001, 12, 0).Tables[0].Rows.Count > 0, dal.OrderThirdPartyLogSearch(9001, 21, 1).Tables[0].Rows.Count > 0, dal.OrderThirdPartyLogSearch(0, 12, 0).Tables[0].Rows.Count > 0 });
            // Request tail[5]: the station 12 and the status list go into the text, while the
            // dates and the last value are parameters.
            dal.OrderThirdPartyStationCheckQuery(12, "2026-12-01", "2026-12-02", "(1,2)", "900");
            // Station 0 drops the station filter, and the null last argument is sent as "".
            dal.OrderThirdPartyStationCheckQuery(0, "2026-12-01", "2026-12-02", "(3)", null);
            // true sets FinanceStatus to 1 and false sets it to null; a null form code is sent as
            // "".
            Assert.True(dal.EnsureFinance("9001", true) && dal.EnsureFinance(null, false));

            Assert.Equal(new[] { false, false, false, false }, empty);
            Assert.Equal(new[] { true, true, true, true }, found);
            Request[] r = Server.Requests.ToArray();
            // isReturn writes the form code and replace type 2 into the text instead of passing
            // them as parameters.
            Assert.Contains("WHERE otp.FormCode=9001 AND otp.ReplaceType=2", r[0].Text);
            Assert.Equal(9001L, r[3]["@FormCode"]);
            // The last nine requests, in call order: two existence checks, three log searches, two
            // station-check queries and two finance updates.
            Request[] tail = r.Skip(r.Length - 9).ToArray();
            Assert.Contains("and ExpressCompanyID=@ExpressCompanyID", tail[0].Text);
            Assert.Contains("and IsAssign=1", tail[1].Text);
            // Station type 1 sends the form code and station 21 as parameters and adds IsAssign=1.
            Assert.Equal(new object[] { 9001L, 21 }, tail[1].Parameters.Select(p => p.Value));
            Assert.Contains("b.ExpressCompanyID=@ExpressCompanyID and a.LogType='2' order", tail[2].Text);
            Assert.Contains("IsAssign=1 order", tail[3].Text);
            // Form code 0 leaves out the form-code parameter, so only the station id is sent.
            Assert.Equal(new object[] { 12 }, tail[4].Parameters.Select(p => p.Value));
            Assert.Contains("where StationId=12 and LogDate between @BeginTime and @EndTime and status in (1,2)", tail[5].Text);
            Assert.Contains("LogDate between @BeginTime and @EndTime and status in (3)", tail[6].Text);
            Assert.DoesNotContain("StationId=", tail[6].Text);
            Assert.Equal(new object[] { "2026-12-01", "2026-12-02", "" }, tail[6].Parameters.Select(p => p.Value));
            Assert.StartsWith("Update StationDailyOrderPrice set FinanceStatus=1,", tail[7].Text);
            Assert.StartsWith("Update StationDailyOrderPrice set FinanceStatus=null,", tail[8].Text);
            Assert.Equal("", tail[8]["@FormCode"]);
        }

        /// <summary>
        /// Checks that each report or single statement runs the command whose text holds its
        /// fragment: row readers return the echoed fragment, and update or insert methods return
        /// true from the one affected row.
        /// </summary>
        [Fact]
        public void ReportsAndSingleStatementsRunTheirOwnCommandWithTheGivenValues()
        {
            string[] fragments =
            {
                "codeType='订单对应第三方状态' and codeNo=5", "select status from orderThirdParty where formCode=9001", "where otp.ReplaceType=2 and af.Status=10",
                "where otp.ReplaceType=2 and otp.FormCode = @FormCode", "insert into orderThirdPartylog(FormCode,Operater,IP,LogTxt,LogTime,Status,LogType) (select", "UPDATE OrderThirdParty SET Status = 6,UpdateMan = @Oper",
                "af.Status as IsPrint", "SELECT * FROM dbo.AcceptForm where AcceptCode=@AcceptCode", "SELECT * FROM OrderThirdParty where formCode=@formCode", "OrderThirdParty.TransferToStation = 13 union",
                "OrderThirdParty.BeforeTransferStation = 13", "View_OrderForm.* from OrderThirdParty", "update OrderThirdParty set Status = @Status where FormCode = @FormCode",
                "left join ExpressCompany as ex (nolock) on OrderthirdParty.ExpressCompanyID = ex.ExpressCompanyID where 1=1", "join warehouse w on sci.codeno=w.warehouseid",
                "on ex.ExpressCompanyID = StationDailySum.StationID where 1=2", "from StationDailyOrder where CreateTime=", "cityid=area.father where 1=3",
                "father = @CityID", "otp.ExpressCompanyID = 12", "Update StationDailySum set FinanceStatus=1 where ID = 7;", "where sec.subexpresscompanyid =21",
                "select * from DeliveryMan dm where deliveryManID=@DeliveryManID", "as t where DeliverMan='E001'", "oth.Status in (1,2) AND oth.ReceiveTime between @BeginTime",
                "SET OpType=1", "INSERT INTO dbo.OrderThirdPartyStationCheck", "where otp.FormCode = @FormCode"
            };
            foreach (string fragment in fragments)
            {
                // Each closure echoes its own fragment, so the value returned proves which
                // registration matched.
                Server.Query(fragment, call => new Answer { Tables = { Data.Table("q", Data.Row(fragment)) }, RowsAffected = 1 });
            }
            var dal = new OrderThirdPartyData();
            // Reads the echoed fragment from the first row of a returned table.
            Func<DataTable, object> q = t => t.Rows[0]["q"];

            // Each entry makes one request, so the list position equals the request index in r
            // below; the first two entries come back as a single value rather than a table.
            var answers = new List<object>
            {
                dal.GetDMSStatusByOrderStatus(5), dal.GetDMSStatus(9001), q(dal.GetDMSReturnOrderByCondition(" and af.Status=10")), q(dal.GetAcceptFormByFormCode("A1")),
                dal.LogReturnPrint("u1", "ip", 9001), dal.submitFetchResultInHouse("u1", "ip", 9001, 6, null), q(dal.GetOrderThirdPartyIsPrint("A1")), q(dal.GetAcceptForm("A1")), q(dal.GetOrderThirdParty("9001")),
                q(dal.GetTransferByStationAndStatus("8", 13)), q(dal.GetTransferApproveOutByStation("2026-12-01", null, 13)), q(dal.GetTransferOrderThirdPartyByFormCode(9001)), dal.UpdateTransferStatus("9001", "9"),
                q(dal.OrderThridPartyFinanceInMoneyReport("where 1=1")), q(dal.GetWareHouseList().Tables[0]), q(dal.OrderThridPartyFinanceInMoneySumReport("where 1=2")),
                q(dal.OrderThridPartyFinanceInMoneySumReportDetail(Day, "12", "1")), q(dal.OrderThridPartyExpressPriceReport("where 1=3")), q(dal.OrderThridPartyExpressPriceReportDetail("440300", "1=1")),
                q(dal.OrderThridPartyStationReturnReport(Day, Day.AddDays(1), 12)), dal.EnsureFinanceSum(7, Day, Day.AddDays(1), "1"), q(dal.GetSubStationByID(21)), q(dal.GetDeliveryManByID("31")),
                q(dal.OrderStockCheckQuery2("2026-12-01", "2026-12-02", 12, "DeliverMan='E001'").Tables[0]), q(dal.OrderStockCheckQuery("2026-12-01", "2026-12-02", 12, "(1,2)", "900").Tables[0])
            };
            // Requests 25 and 26; their results are not read, only their text and values.
            dal.OrderThirdPartyStationCheckDelete(12);
            dal.OrderThirdPartyStationCheckInsert(9001, 12, "1", "2", null, "u1");
            answers.Add(q(dal.OrderThirdPartyStationCheckByFormCode("9001")));

            // Expected order: fragments 0 to 3, true twice for the log and fetch updates,
            // fragments 6 to 11, true for the transfer status update, fragments 13 to 19, true for
            // the finance-sum update, fragments 21 to 24, then fragment 27.
            Assert.Equal(fragments.Take(4).Cast<object>().Concat(new object[] { true, true }).Concat(fragments.Skip(6).Take(6)).Concat(new object[] { true }).Concat(fragments.Skip(13).Take(7)).Concat(new object[] { true }).Concat(fragments.Skip(21).Take(4)).Append(fragments[27]), answers);
            Request[] r = Server.Requests.ToArray();
            // Null arguments go out as "": the fetch log at request 5 and the end time at request
            // 10; the print check at request 6 sends the accept code under @FormCode.
            Assert.Equal(new object[] { "u1", "ip", "u1", "ip", "", "A1", "8", "", "9", "9001" }, new[] { r[4]["@Oper"], r[4]["@Ip"], r[5]["@Oper"], r[5]["@Ip"], r[5]["@Log"], r[6]["@FormCode"], r[9]["@Status"], r[10]["@ETime"], r[12]["@Status"], r[12]["@FormCode"] });
            // The fetch update writes the form code into its WHERE clause, while operator, IP and
            // log are parameters.
            Assert.Contains("WHERE FormCode=9001", r[5].Text);
            // Request 16 sends the station id as the string "12", request 18 sends the city id,
            // and request 20 sends the accept type.
            Assert.Equal(new object[] { "12", "1", "440300", "1" }, new[] { r[16]["@StationID"], r[16]["@AcceptType"], r[18]["@CityID"], r[20]["@AcceptType"] });
            // EnsureFinanceSum limits the update to the station of sum row 7 through a subquery on
            // StationDailySum.
            Assert.EndsWith("and OrderThirdParty.ExpressCompanyID=(select StationID from StationDailySum where ID = 7)", r[20].Text);
            // The delivery-man condition goes into the text, so only the two dates are parameters.
            Assert.Equal(new object[] { "2026-12-01", "2026-12-02" }, r[23].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "2026-12-01", "2026-12-02", "900" }, r[24].Parameters.Select(p => p.Value));
            // This stock query writes the station in as a quoted string and the status list into
            // the text, and passes the dates and "900" as parameters.
            Assert.Contains("and oth.ExpressCompanyId='12'", r[24].Text);
            // The station-check delete matched the fragment that sets OpType to 1, and it targets
            // station 12 rows whose OpType is 0.
            Assert.Contains("StationID=12 AND OpType=0", r[25].Text);
            // The insert writes the form code and station into the text, uses getdate() for the
            // time and 0 for the last column, and sends the rest as parameters.
            Assert.Contains("VALUES (9001,getdate(),12,@AcceptType,@Status,@Remark,@CreateMan,0)", r[26].Text);
            // The null remark is sent as "".
            Assert.Equal(new object[] { "1", "2", "", "u1" }, r[26].Parameters.Select(p => p.Value));
        }
    }
}
