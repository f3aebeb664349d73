/*
 * Checks the return pretreatment data layer against a scripted SQL server. A status query gives
 * each save and assignment its guard, and the checked writes then go out as committed batches. The
 * tests also cover the mapping from type and status to a screen code, and the plain procedures and
 * queries. DeclareStatus queues rows for that status query, so consecutive checks see successive
 * states. Each test reads Server.Requests by position, so its indexes depend on how many requests
 * every call issues.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.Domain.Model.AfterSales;
using Selnotec.ERP.DAL.AfterSales;
using Selnotec.ERP.Model.Order;
using Selnotec.ERP.Model.Stock.Voucher;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.AfterSales
{
    public class ReturnReplacementPretreatmentDALTests : StandInTest
    {
        public ReturnReplacementPretreatmentDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        private static readonly DateTime Day = new DateTime(2026, 12, 1);

        private void DeclareStatus(params object[][] rows)
        {
            // Each status query takes the next row, so rows must be given in call order. If there
            // is one status query too many, it finds the queue empty and Dequeue throws
            // InvalidOperationException.
            var queue = new Queue<object[]>(rows);
            Server.Query("SELECT t1.ReturnsType,isnull(t2.PreStatus,0) PreStatus,t2.PreFrom", call => Answer.Rows(Data.Table("ReturnsType,PreStatus,PreFrom", queue.Dequeue())));
        }

        private static void Save(string staffNo, int preFrom)
        {
            // Saves return R100 with the given preFrom and type 2. It has one returned line (two
            // of SKU1, suit S1, row 1, reason R1) and one ordered line (one SKU2 with an empty
            // suit code).
            new ReturnReplacementPretreatmentDAL().SavePretreatmentReturnReplacementInfo(staffNo, "10.0.0.1", preFrom, "R100", "备注", "退款", 2,
                new List<ReturnInDetail> { new ReturnInDetail { ProductCode = "SKU1", SuitCode = "S1", SuitRowNO = 1, Amount = 2, Size = "L", ReasonID = "R1" } },
                new List<OrderDetailInfo> { new OrderDetailInfo(null, 0, "SKU2", "裤子", "件", 1, 50m, 0m, "M", false, false, false) { SuitCode = "" } });
        }

        [Fact]
        public void SavingAPretreatmentSendsFormLogAndLinesAsOneCommittedBatch()
        {
            // Each of the three saves meets its own state. No form yet (PreStatus 0) leads to an
            // insert. An open form with PreFrom 1 leads to an update. An open form with PreFrom 2
            // refuses a save passing preFrom 1.
            DeclareStatus(Data.Row(2, 0, null), Data.Row(2, 1, 1), Data.Row(2, 1, 2));
            Server.Query("PretreatmentLog(ReturnsCode,CsNo,OperateType,IP,LogTxt)", call => Answer.Affected(5));

            Save("cs01", 1);
            Save("cs02", 1);
            // The save stops with PretreatmentExclusiveException after its status query (r[4]) and
            // before any write.
            Assert.Equal("后台客服已经处理，不需再操作！", Assert.Throws<PretreatmentExclusiveException>(() => Save("cs03", 1)).Message);

            Request[] r = Server.Requests.ToArray();
            // Each successful save sends a status query and then a batch, and the failed save
            // sends only its status query, which gives five requests.
            Assert.Equal(5, r.Length);
            string[] first = r[1].Text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            Assert.Equal(new[]
            {
                "INSERT INTO PretreatmentForm(ReturnsCode,Comment,RefundComment,PreFrom,ReturnsType) VALUES(@p0,@p1,@p2,@p3,@p4)",
                "INSERT INTO PretreatmentLog(ReturnsCode,CsNo,OperateType,IP,LogTxt) VALUES(@p5,@p6,@p7,@p8,@p9)",
                "INSERT INTO PretreatmentReturnsDetail(ReturnsCode,ProductCode,SuitCode,SuitRowNo,OrderAmount,size,ReturnsType) VALUES(@p10,@p11,@p12,@p13,@p14,@p15,@p16)",
                "UPDATE ReturnsDetail set ReasonID = @p17 where ReturnsCode = @p18 and ProductCode = @p19 and SuitCode = @p20 and SuitRowNo = @p21",
                "INSERT INTO PretreatmentReturnsDetail(ReturnsCode,ProductCode,SuitCode,SuitRowNo,OrderAmount,size,ReturnsType) VALUES(@p22,@p23,@p24,@p25,@p26,@p27,@p28)"
            }, first);
            // Parameter names run across the whole batch. The form row binds R100, the two
            // comments, preFrom 1 and type 2, and the log row uses operate type 12. The returned
            // line gives a detail with type "0" plus a ReasonID update. The ordered line gives a
            // detail with suit row 0, amount 1 and type "1".
            Assert.Equal(new object[] { "R100", "备注", "退款", 1, 2, "R100", "cs01", 12, "10.0.0.1", "预处理录入", "R100", "SKU1", "S1", 1, 2, "L", "0", "R1", "R100", "SKU1", "S1", 1, "R100", "SKU2", "", 0, 1, "M", "1" },
                r[1].Parameters.Select(p => p.Value));
            // With PreStatus 1 the save updates the form, then deletes and rewrites the detail
            // lines in the same batch.
            Assert.StartsWith("UPDATE PretreatmentForm SET Comment =@p0 ,RefundComment = @p1,ReturnsType = @p2 where ReturnsCode = @p3", r[3].Text.Trim());
            Assert.Contains("DELETE FROM PretreatmentReturnsDetail where ReturnsCode = @p4", r[3].Text);
            // The update's log row carries cs02, operate type 0 and a log text ending in a space.
            // The status query runs outside any transaction (id 0), while both batches commit.
            Assert.Equal(new object[] { "cs02", 0, "预处理修改 " }, new[] { r[3]["@p6"], r[3]["@p7"], r[3]["@p9"] });
            Assert.Equal(0, r[0].TransactionId);
            Assert.Equal(new[] { TransactionOutcome.Committed, TransactionOutcome.Committed }, new[] { r[1].Outcome, r[3].Outcome });
            Assert.Equal("R100", r[4]["@ReturnsCode"]);
        }

        [Fact]
        public void AssigningChecksEveryCodeThenUpdatesAllInOneCommittedBatch()
        {
            // The rows come in this order: R100 and R101 pass, R102 fails on ReturnsType 0, R103
            // fails on PreStatus 0 and R104 fails on PreStatus 3.
            DeclareStatus(Data.Row(2, 2, 1), Data.Row(2, 4, 1), Data.Row(0, 2, 1), Data.Row(2, 0, null), Data.Row(2, 3, 1));
            Server.Query("UPDATE PretreatmentForm set PreStatus=", call => Answer.Affected(4));
            Server.Query("UPDATE PretreatmentForm set Priority = Priority + 1", call => Answer.Affected(2));
            var dal = new ReturnReplacementPretreatmentDAL();

            // Both codes are checked before the single batch, so Requests[0] and [1] are status
            // queries and [2] is the batch.
            dal.AssignPretreatedToCS(new List<string> { "R100", "R101" }, "cs01", "张三", "mgr", "10.0.0.1");
            Assert.Throws<PretreatmentExclusiveException>(() => dal.AssignPretreatedToCS(new List<string> { "R102" }, "cs01", "张三", "mgr", "ip"));
            Assert.Equal("没有预处理的退货单，不能进行分配", Assert.Throws<PretreatmentExclusiveException>(() => dal.AssignPretreatedToCS(new List<string> { "R103" }, "cs01", "张三", "mgr", "ip")).Message);
            Assert.Equal("处理完成过的退货单，都不能再分配", Assert.Throws<PretreatmentExclusiveException>(() => dal.AssignPretreatedToCS(new List<string> { "R104" }, "cs01", "张三", "mgr", "ip")).Message);
            // ImprovePriority reads no status row, because the queue is already empty, and this
            // gives seven requests in all.
            dal.ImprovePriority("R100", "cs01", "10.0.0.1");

            Request batch = Server.Requests[2];
            // Each per-code parameter name carries its index in the parameter list. After CsNo,
            // StaffNO, IP and LogTxt, R100 is @ReturnsCode4 and R101 is @ReturnsCode5. The log
            // rows use operate type 10.
            Assert.Contains("UPDATE PretreatmentForm set PreStatus=2,CSNo = @CsNo,HandleTimes = 0,StartTime = getdate() where ReturnsCode = @ReturnsCode4", batch.Text);
            Assert.Contains("VALUES(@ReturnsCode5,@StaffNO,10,@IP,@LogTxt)", batch.Text);
            Assert.Equal(new object[] { "cs01", "mgr", "10.0.0.1", "分配任务给 张三", "R100", "R101" }, batch.Parameters.Select(p => p.Value));
            Assert.Equal(TransactionOutcome.Committed, batch.Outcome);
            Request raise = Server.Requests.Last();
            Assert.Contains("where ReturnsCode = @p0", raise.Text);
            // The priority rise and its log row (operate type 11) go out as one committed batch.
            Assert.Equal(new object[] { "R100", "R100", "cs01", 11, "10.0.0.1", "提高优先级" }, raise.Parameters.Select(p => p.Value));
            Assert.Equal(TransactionOutcome.Committed, raise.Outcome);
            Assert.Equal(7, Server.Requests.Count);
        }

        [Fact]
        public void CheckStatusMapsTypeAndStatusToTheScreenCode()
        {
            // Each row is (ReturnsType, PreStatus, PreFrom) and feeds one CheckStatus call.
            object[][] cases = { Data.Row(2, 3, 1), Data.Row(0, 1, 1), Data.Row(2, 9, 1), Data.Row(2, 0, 1), Data.Row(2, 1, 1), Data.Row(2, 4, 1), Data.Row(2, 5, 1), Data.Row(2, 2, 1) };
            DeclareStatus(cases);
            var dal = new ReturnReplacementPretreatmentDAL();

            // Select is lazy, so the calls run in row order while Assert.Equal enumerates. Type 0
            // gives 5 whatever the status. For type 2, PreStatus 0, 1, 2, 3, 4 and 5 give 0, 3, 1,
            // 2, 4 and 6, and an unknown 9 gives 5.
            Assert.Equal(new[] { 2, 5, 5, 0, 3, 4, 6, 1 }, cases.Select(c => dal.CheckStatus("R100")));
            Assert.All(Server.Requests, x => Assert.Equal("R100", x["@ReturnsCode"]));
        }

        [Fact]
        public void TheOtherCommandsSendTheReturnsCodeAndHandBackRowsCountsAndOutputs()
        {
            foreach (string name in new[] { "ProcGetPretreatmentDetail", "ProcPretreatmentCSReport", "ProcPretreatmentTotalReport", "ProcPretreatmentTotalReportNew" })
            {
                // Each answer is one row whose Name is the procedure text, so the later assertion
                // shows which procedure each report method calls.
                Server.Procedure(name, "", call => Data.One("Name", call.Text));
            }
            // Both list procedures return a table plus @ReturnCnt, which the methods hand back
            // through their out arguments (7 and 3).
            Server.Procedure("ProcGetPretreatmentInfo_EX", "", call => new Answer { Tables = { Data.Table("ReturnsCode", Data.Row("R100")) }, Outputs = { ["@ReturnCnt"] = 7 } });
            Server.Procedure("ProcGetAssignedPretreated_EX", "", call => new Answer { Tables = { Data.Table("ReturnsCode", Data.Row("R101")) }, Outputs = { ["@ReturnCnt"] = 3 } });
            Server.Procedure("ProcAddHandleTimes", "", call => new Answer { Outputs = { ["@ReturnInfo"] = 2 } });
            Server.Procedure("ProcGetHandleTimes", "", call => new Answer { Outputs = { ["@ReturnInfo"] = 6 } });
            Server.Procedure("ChangePretreatmentStatus_EX1", "", call => Answer.Scalar(1));
            Server.Procedure("ProcGetCanRefundMoney", "", call => Answer.Scalar(88.5m));
            Server.Procedure("ProcUpdatePretreateFormStatus", "", call => Answer.Affected(1));
            Server.Procedure("ProcCancelReturn", "", call => Answer.Affected(1));
            Server.Query("select distinct(CSNo)", call => Data.One("CSNo", "cs01"));
            Server.Query("from PretreatmentLog p left join Employee", call => Answer.Rows(Data.Table("EmployeeName,LogTxt,LogTime", Data.Row("张三", "分配", Day))));
            Server.Query("PretreatmentReturnsDetail", call => Answer.Affected(1));
            Server.Query("SELECT ProductCode,SuitCode,SuitRowNo,OrderAmount,SIZE,ReturnsType FROM PretreatmentReturnsDetail", call => Data.One("ProductCode", "SKU1"));
            Server.Query("SELECT count(1) FROM PretreatmentReturnsDetail", call => Answer.Scalar(1));
            Server.Query("UPDATE PretreatmentForm SET ReturnsType", call => Answer.Affected(1));
            Server.Query("SELECT Status FROM ReturnsForm", call => Answer.Scalar(1));
            Server.Query("from PretreatmentForm T1 (nolock)", call => Answer.Scalar(0));
            Server.Query("select count(*) from pretreatmentForm", call => Answer.Scalar(1));
            var dal = new ReturnReplacementPretreatmentDAL();

            Assert.Equal("R100", dal.GetAfterSalesReceiptOrder("where 1=1", out int received).Rows[0]["ReturnsCode"]);
            Assert.Equal("R101", dal.GetAssignedPretreatedReturnReplacementInfo("1", "cs01", "ip", out int assigned).Rows[0]["ReturnsCode"]);
            Assert.Equal(new object[] { 7, 3 }, new object[] { received, assigned });
            Assert.Equal(new[] { "ProcGetPretreatmentDetail", "ProcPretreatmentCSReport", "ProcPretreatmentTotalReport", "ProcPretreatmentTotalReportNew" }, new[]
            {
                dal.GetPretreatmentReturnReplacementDetail(1, "R100"), dal.GetReportDetailByCSIdAndDate("cs01", Day, Day.AddDays(1)), dal.GetReportDetailByDate(Day, Day.AddDays(1)), dal.GetReportDetailByDateNew(Day, Day.AddDays(1))
            }.Select(t => t.Rows[0]["Name"]));
            Assert.Equal("cs01", dal.GetCSId(Day, Day.AddDays(1)).Rows[0]["CSNo"]);
            Assert.Equal("张三", dal.GetPretreatmentLog("R100").Rows[0]["EmployeeName"]);
            Assert.Equal(new object[] { 2, 6, 1, 88.5m, 1 }, new object[] { dal.AddHandleTimes("R100", "激活", "cs01", "ip"), dal.GetAddHandleTimesResult("R100"), dal.ChangePretreatmentStatus("R100", 3, "cs01", "ip"), dal.GetCanRefundMoney("R100"), dal.CheckCsReturn("R100", null) });
            Assert.Equal(new[] { true, true, false }, new[] { dal.IsReturnInHouse("R100"), dal.IsPretreatment("R100"), dal.IsNeedCreteRefund("R100") });
            Assert.Equal("SKU1", dal.GetPretreatmentInfoByReturnsId("R100").Rows[0]["ProductCode"]);
            dal.UpdatePreStatus("R100", 1, "cs01", "ip");
            dal.DeletePretreatmentDetailsByReturnsId("R100");
            // A null suit code is sent as an empty string, which r[19] checks.
            dal.SaveReturnReplaceInfo("R100", "SKU1", null, 1, 2, "L", 1, 0);
            dal.UpdateReturnReplaceType("R100", 1);
            dal.CancelReturn("R100", "cs01", "ip");

            Request[] r = Server.Requests.ToArray();
            // Each call above issues one request, so r[0] to r[21] follow the call order. r[6] is
            // GetCSId, and r[12] shows that a null staff number becomes an empty @CSNo.
            Assert.Equal(new object[] { "where 1=1", "1", "cs01", 1, "cs01", Day }, new[] { r[0]["@Condition"], r[1]["@IsDraw"], r[1]["@CsId"], r[2]["@Flag"], r[3]["@CSNo"], r[6]["@BeginTime"] });
            Assert.Equal(new object[] { "R100", "激活", "R100", 3, "" }, new[] { r[8]["@ReturnsCode"], r[8]["@LogTxt"], r[9]["@ReturnsId"], r[10]["@statusValue"], r[12]["@CSNo"] });
            Assert.Equal(new object[] { "R100", "SKU1", "", 1, 2, "L", 1, 0 }, r[19].Parameters.Select(p => p.Value));
            Assert.Contains("VALUES(@ReturnsCode,@ProductCode,@SuitCode,@SuitRowNo,@OrderAmount,@Size,@ReturnsType,@CsFlag)", r[19].Text);
            Assert.Equal(new object[] { 1, "R100", "R100", "cs01" }, new[] { r[20]["@ReturnsType"], r[20]["@ReturnsCode"], r[21]["@ReturnsCode"], r[21]["@CsNo"] });
        }
    }
}
