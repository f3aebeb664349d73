/*
 * Checks the Redeploy transfer voucher data access class against the scripted server. It covers
 * creation, approval, shipping and receiving status changes, detail edits, and queries and
 * condition lists. Each call sends one request, read back from Server.Requests by position. The
 * asserts pin parameter order, the values enums are sent as, and the literal SQL built from
 * criteria. GetConnection sends nothing, so it does not shift the indexes.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class RedeployTests : StandInTest
    {
        /// <summary>
        /// Most single-voucher procedures take this code first; the index- and mode-driven ones put
        /// it second.
        /// </summary>
        private const string Code = "@RedeployCode varchar(20)";
        /// <summary>
        /// Bit output that the boolean methods such as StorageAgree, Edit and the detail edits
        /// return.
        /// </summary>
        private const string Result = ", @Result bit output";

        public RedeployTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void AVoucherIsAddedAgreedMovedAndStored()
        {
            // The new code echoes @Status, so DB0 and DB1 tell the plain Add from the one inside
            // the unit of work.
            Server.Procedure("ProcRedeployInsert", "@RedeployTime datetime, @FromWhere varchar(20), @ToWhere varchar(20), @Remark nvarchar(200), @Maker varchar(20), @ByPeople varchar(20), @Status int, @RedeployCode nvarchar(20) output", c => Data.Outputs("@RedeployCode", "DB" + c["@Status"]));
            Server.Procedure("ProcRedeployInsertByPurchase", "@PurchaseCode varchar(20), @ToWhere varchar(20), @Percentage decimal(18,2), @Maker varchar(20), @RedeployCode varchar(20) output", c => Data.Outputs("@RedeployCode", "DB9"));
            Server.Procedure("ProcNoGenerateGet2", "@NoType varchar(10), @HouseCode varchar(20), @length int, @code varchar(20) output", c => Data.Outputs("@code", "DB0001"));
            Server.Procedure("ProcRedeployDelete", Code, c => Answer.Affected(1));
            Server.Procedure("ProcRedeployManagerAgree", Code + ", @Manager varchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcRedeployStorageAgree", Code + ", @HouseAdmin varchar(20)" + Result, c => Data.Outputs("@Result", true));
            Server.Procedure("ProcRedeployIn", Code + ", @HouseAdmin varchar(20), @ByPeople varchar(20), @Remark nvarchar(200)", c => Answer.Affected(1));
            Server.Procedure("ProcRedeployStorageEx1", Code + ", @HouseAdmin varchar(20)" + Result, c => Data.Outputs("@Result", false));
            Server.Procedure("ProcRedeployDownConfirm", Code + ", @ByMan varchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcRedeployDetailUpQuantityModify", Code + ", @ProductCode varchar(20), @UpQuantity int, @LocationNo varchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcStockRedeployAutoJob", "@Index int", c => Answer.Affected(1));
            Server.Procedure("ProcStockRedeployEdit", "@Mode int, " + Code + ", @Type int, @DistrictCode varchar(20), @FromWhere varchar(20), @ToWhere varchar(20), @Maker varchar(20), @HouseAdmin varchar(20), @Remark nvarchar(200)" + Result, c => Data.Outputs("@Result", true));
            Server.Procedure("ProcStockRedeployDetailEditBigToSmallEx", "@Index int, " + Code + ", @ProductCode varchar(20), @Quality int, @Staff varchar(20), @IfDelete int, @Return int output" + Result, c => Data.Outputs("@Return", 2, "@Result", true));
            Server.Procedure("ProcStockRedeployDetailEditSmallToBigEx", "@Index int, " + Code + ", @ProductCode varchar(20), @Quality int, @Staff varchar(20), @LocationNo varchar(20), @IfDelete int, @Return int output" + Result, c => Data.Outputs("@Return", 3, "@Result", false));
            Server.Procedure("ProcStockRedeployDetailModifyEx", "@Index int, " + Code + ", @ProductCode varchar(20), @Quality int, @LocationNo varchar(20), @LocationNoNew varchar(20), @Oper varchar(20), @Return int output" + Result, c => Data.Outputs("@Return", 4, "@Result", true));
            Server.Procedure("ProcStockRedeployDetailDeleteEx", "@Index int, " + Code + ", @DeleteReason nvarchar(200), @CancelBy varchar(20)" + Result, c => Data.Outputs("@Result", true));
            Server.Procedure("ProcUpdateRedeployPrintCountEx", Code + ", @DistrictCode varchar(20), @RedeployType int" + Result, c => Data.Outputs("@Result", true));
            // The inline status updates answer one affected row only for DB1, so the checks below
            // show these methods return true when a row changed and false when none did.
            Server.Query("update Redeploy set status=", c => Answer.Affected((string)c["@RedeployCode"] == "DB1" ? 1 : 0));

            var redeploy = new Redeploy();
            DateTime time = new DateTime(2026, 12, 1, 8, 0, 0);
            Assert.Equal("DB0", redeploy.Add(time, "SZ", "BJ", "调拨", "maker", "by", 0));
            string inUnit;
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                inUnit = redeploy.AddByIunitWork(time, "SZ", "BJ", "调拨", "maker", "by", 1);
                // Inside a unit of work, GetConnection gives the same object on both calls and
                // sends no request.
                Assert.Same(redeploy.GetConnection(), redeploy.GetConnection());
                uow.Complete();
            }
            Assert.Equal("DB1", inUnit);
            Assert.Equal("DB9", redeploy.Add("CG1", "BJ", 0.5m, "maker"));
            Assert.Equal("DB0001", redeploy.GetSerialNumber("DB", "SZ", 4));
            redeploy.Delete("DB0");
            redeploy.ManagerAgree("DB1", "manager");
            Assert.True(redeploy.StorageAgree("DB1", "admin"));
            // Moves DB1 to status 6 only from status 2 and stores the express note and sender, as
            // r[7] pins.
            Assert.True(redeploy.UpdateMoveStatusAndExpressNote("DB1", 6, 2, "SF123", "sender"));
            // Moves to status 5 only from status 6 and stamps the receive time on the server; DB2
            // matches no row, so the result is false.
            Assert.False(redeploy.UpdateMoveStatus("DB2", 5, 6, "receiver"));
            redeploy.RedeployIn("DB1", "admin2", "by", "入库");
            Assert.False(redeploy.RedeployStorage("DB1", "admin2"));
            redeploy.RedeployDownConfirm("DB1", "man");
            redeploy.RedeployUpQuantityModify("DB1", "P1", 3, "A-01");
            redeploy.RedeployAuto(2);
            // The one house argument is sent as both @FromWhere and @ToWhere, and the
            // RedeployUpdate mode goes out as 2 (r[14]).
            Assert.True(redeploy.Edit(Redeploy.RedeployEditMode.RedeployUpdate, "DB1", 1, "D1", "SZ", "maker", "admin", "改"));
            // The out arguments receive each procedure's @Return (2, 3 and 4) whatever bit is
            // returned, as the false from InsertOneSmallToBig shows.
            Assert.True(redeploy.InsertOneBigToSmall(1, "DB1", "P1", 3, "staff", 0, out int bigToSmall));
            Assert.False(redeploy.InsertOneSmallToBig(1, "DB1", "P1", 3, "staff", "A-01", 1, out int smallToBig));
            // Type.ForOrders is sent as @Index 1.
            Assert.True(redeploy.RedeployQualityModify(Redeploy.Type.ForOrders, "DB1", "P1", 2, "A-01", "A-02", "oper", out int modify));
            Assert.Equal(new[] { 2, 3, 4 }, new[] { bigToSmall, smallToBig, modify });
            Assert.True(redeploy.RedeployDetailDelete(1, "DB1", "错单", "canceller"));
            // Type.Auto is sent as @RedeployType 3, as r[19] checks.
            Assert.True(redeploy.UpdateReployPrintCount("DB1", "D1", Redeploy.Type.Auto));

            // r[1] is the unit-of-work insert, r[7] and r[8] the inline status updates, and r[14]
            // to r[19] the edit, detail and print-count procedures.
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { time, "SZ", "BJ", "调拨", "maker", "by", 0 }, r[0].Parameters.Take(7).Select(p => p.Value));
            Assert.Equal(TransactionOutcome.Committed, r[1].Outcome);
            Assert.Equal(new object[] { "CG1", "BJ", 0.5m, "maker" }, r[2].Parameters.Take(4).Select(p => p.Value));
            Assert.Equal(new object[] { "DB", "SZ", 4 }, r[3].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal("DB0", r[4]["@RedeployCode"]);
            Assert.Equal("manager", r[5]["@Manager"]);
            Assert.Contains("set status=6,ExpressNote=@ExpressNote", r[7].Text);
            Assert.EndsWith("where status=2 and RedeployCode=@RedeployCode", r[7].Text);
            Assert.Equal(new object[] { "SF123", "sender", "DB1" }, r[7].Parameters.Select(p => p.Value));
            Assert.Contains("status=5,receiveTime=getdate(),receiveMan=@ReceiveMan where status=6", r[8].Text);
            Assert.Equal(new object[] { "DB1", "admin2", "by", "入库" }, r[9].Parameters.Select(p => p.Value));
            Assert.Equal("man", r[11]["@ByMan"]);
            Assert.Equal(new object[] { "DB1", "P1", 3, "A-01" }, r[12].Parameters.Select(p => p.Value));
            Assert.Equal(2, r[13]["@Index"]);
            Assert.Equal(new object[] { 2, "DB1", 1, "D1", "SZ", "SZ", "maker", "admin", "改" }, r[14].Parameters.Take(9).Select(p => p.Value));
            Assert.Equal(new object[] { 1, "DB1", "P1", 3, "staff", 0 }, r[15].Parameters.Take(6).Select(p => p.Value));
            Assert.Equal(new object[] { 1, "DB1", "P1", 3, "staff", "A-01", 1 }, r[16].Parameters.Take(7).Select(p => p.Value));
            Assert.Equal(new object[] { 1, "DB1", "P1", 2, "A-01", "A-02", "oper" }, r[17].Parameters.Take(7).Select(p => p.Value));
            Assert.Equal(new object[] { 1, "DB1", "错单", "canceller" }, r[18].Parameters.Take(4).Select(p => p.Value));
            Assert.Equal(new object[] { "DB1", "D1", 3 }, r[19].Parameters.Take(3).Select(p => p.Value));
        }

        [Fact]
        public void QueriesAndReportsComeBackFromTheirCommands()
        {
            // One row with Status 2, reused by every answer.
            DataTable one = Data.Table("RedeployCode,Status", Data.Row("DB1", 2));
            Server.Procedure("ProcRedeployView", Code, c => Answer.Rows(one));
            Server.Procedure("ProcRedeploySelectByStatus", "@Status int", c => Answer.Rows(one));
            Server.Procedure("ProcStockRedeployQueryEx", "@Index int, " + Code + ", @ProductCode varchar(20), @DistrictCode varchar(20), @RedeployType int, @Status int", c => Answer.Rows(one));
            Server.Procedure("ProcStockRedeployQueryAutoEx", "@Index int, " + Code + ", @ProductCode varchar(20), @DistrictCode varchar(20), @RedeployType int", c => Answer.Rows(one));
            Server.Procedure("ProcStockRedeployQueryByConditionEx", "@Index int, @Condition nvarchar(2000)", c => Answer.Rows(one));
            Server.Procedure("ProcRedeployQueryByProductAndHouseCode", "@ProductCode varchar(20), @HouseCode varchar(20)" + Result, c => Data.Outputs("@Result", true));
            Server.Query("(status=1 or status=2)", c => Answer.Rows(one));
            Server.Query("(status=6 or status=5)", c => Answer.Rows(one));
            // DB1 gets the row; any other code gets an empty table with the same columns, which
            // GetStatus turns into an empty string.
            Server.Query("select * from Redeploy where RedeployCode=@RedeployCode", c => (string)c["@RedeployCode"] == "DB1" ? Answer.Rows(one) : Answer.Rows(one.Clone()));
            Server.Query("as DiffQuantity from redeploydetail rd", c => Answer.Rows(one));
            Server.Query("from redeploydetail where RedeployCode in(", c => Answer.Rows(one));

            var redeploy = new Redeploy();
            using (IDataReader reader = redeploy.View("DB1"))
            {
                Assert.True(reader.Read());
                Assert.Equal("DB1", reader["RedeployCode"]);
            }
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 2);
            // With a range, the times are written into the SQL in sortable format, against
            // MakeTime for move-out and ConfirmTime for move-in, while the house goes in as a
            // parameter; the overloads without a range send only the house.
            Assert.Single(redeploy.GetMoveOut(begin, end, "SZ").Tables[0].Rows);
            Assert.Single(redeploy.GetMoveOut("SZ").Tables[0].Rows);
            Assert.Single(redeploy.GetMoveIn(begin, end, "BJ").Tables[0].Rows);
            Assert.Single(redeploy.GetMoveIn("BJ").Tables[0].Rows);
            Assert.Single(redeploy.ListByStatus(2).Tables[0].Rows);
            // Enum values as sent: RedeployHead 3, Distributive 2, OnWay 6; in the auto query,
            // Redeploy mode is 1 and Auto 3.
            Assert.Single(redeploy.QueryRedeployHeadInfo(Redeploy.RedeployQueryMode.RedeployHead, "DB1", "P1", "D1", Redeploy.Type.Distributive, Redeploy.RedeployStatus.OnWay).Tables[0].Rows);
            Assert.Single(redeploy.QueryRedeployHeadInfoAutoQuery(Redeploy.RedeployQueryMode.Redeploy, "DB1", "P1", "D1", Redeploy.Type.Auto).Tables[0].Rows);
            Assert.Single(redeploy.QueryByCondition(1, "where 1=1").Tables[0].Rows);
            Assert.True(redeploy.QueryDepeloyByProductAndCity("P1", "SZ"));
            Assert.Equal("2", redeploy.GetStatus("DB1"));
            Assert.Equal("", redeploy.GetStatus("DB2"));
            // The condition text is appended after the join as is, as r[12] shows.
            Assert.Single(redeploy.RedeployDiffQuery("where rd.RedeployCode='DB1'").Tables[0].Rows);
            // The code list is split on commas, with quotes and spaces stripped and empty entries
            // dropped, giving one numbered parameter per code: @RedeployCode0 and @RedeployCode1.
            Assert.Single(redeploy.ExportRedeployDetail("'DB1', DB2,,").Tables[0].Rows);

            Request[] r = Server.Requests.ToArray();
            Assert.Contains(string.Format("MakeTime between '{0:s}' and '{1:s}' and FromWhere=@FromWhere", begin, end), r[1].Text);
            Assert.Equal("SZ", r[2]["@FromWhere"]);
            Assert.Contains(string.Format("ConfirmTime between '{0:s}' and '{1:s}'and ToWhere=@ToWhere", begin, end), r[3].Text);
            Assert.Equal(new object[] { 3, "DB1", "P1", "D1", 2, 6 }, r[6].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 1, "DB1", "P1", "D1", 3 }, r[7].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 1, "where 1=1" }, r[8].Parameters.Select(p => p.Value));
            Assert.EndsWith("ON rd.ProductCode=c.ClothesCode where rd.RedeployCode='DB1'", r[12].Text);
            Assert.EndsWith("RedeployCode in(@RedeployCode0,@RedeployCode1)", r[13].Text);
            Assert.Equal(new object[] { "DB1", "DB2" }, r[13].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void ConditionListsFollowTheDirectionTimeAndCriteria()
        {
            // One fragment answers every query from both list methods.
            Server.Query("from Redeploy r left outer join Employee e", c => Data.One("RedeployCode", "DB1"));

            var redeploy = new Redeploy();
            DateTime begin = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 2);
            // Full criteria: r[0] adds the StatusName column, a status pair filter, both houses
            // and the product as parameters, SendTime bounded by the inlined times, and
            // RedeployType=2.
            Assert.Single(redeploy.ListByConditionAll("", "SZ", "BJ", 2, begin, end, "P1", 3, 1).Tables[0].Rows);
            // A voucher code replaces every other filter with status>=2 and the code parameter, as
            // r[1] shows.
            redeploy.ListByConditionAll("DB1", "SZ", "BJ", 2, begin, end, "P1", 3, 0);
            // Nulls, a blank product, type 9 and these trailing values add nothing, so r[2] ends
            // at the fixed type exclusion and sends no parameters.
            redeploy.ListByConditionAll(null, null, null, 9, begin, end, " ", 0, 2);
            // ListByCondition leaves out StatusName, bounds ConfirmTime instead of SendTime and
            // keeps RedeployType=0, as r[3] pins.
            redeploy.ListByCondition("", "SZ", "BJ", 0, begin, end, "P1", 1, 1);
            // With these values the filter becomes status>=2 with TargetInTime inside the range,
            // as r[4] shows.
            redeploy.ListByCondition(null, null, null, 1, begin, end, "", 0, 0);

            Request[] r = Server.Requests.ToArray();
            Assert.Contains("as StatusName", r[0].Text);
            Assert.EndsWith(string.Format("EmployeeNo where r.RedeployType not in (3,4,5) and (r.status=3 or r.status=5) and FromWhere=@FromWhere and ToWhere=@ToWhere and datediff(d,'{0:s}',SendTime)>=0 and datediff(d,'{1:s}',SendTime)<=0 and RedeployCode in (select RedeployCode from RedeployDetail where ProductCode=@ProductCode) and RedeployType=2", begin, end), r[0].Text);
            Assert.Equal(new object[] { "SZ", "BJ", "P1" }, r[0].Parameters.Select(p => p.Value));
            Assert.EndsWith("where r.RedeployType not in (3,4,5) and r.status>=2 and RedeployCode=@RedeployCode", r[1].Text);
            Assert.Equal("DB1", r[1].Parameters.Single().Value);
            Assert.EndsWith("EmployeeNo  where r.RedeployType not in (3,4,5)", r[2].Text);
            Assert.Empty(r[2].Parameters);
            Assert.DoesNotContain("StatusName", r[3].Text);
            Assert.EndsWith(string.Format("and (r.status=3 or r.status=5) and FromWhere=@FromWhere and ToWhere=@ToWhere and datediff(d,'{0:s}',ConfirmTime)>=0 and datediff(d,'{1:s}',ConfirmTime)<=0 and RedeployCode in (select RedeployCode from RedeployDetail where ProductCode=@ProductCode) and RedeployType=0", begin, end), r[3].Text);
            Assert.EndsWith(string.Format("r.status>=2 and datediff(d,'{0:s}',TargetInTime)>=0 and datediff(d,'{1:s}',TargetInTime)<=0", begin, end), r[4].Text);
        }
    }
}
