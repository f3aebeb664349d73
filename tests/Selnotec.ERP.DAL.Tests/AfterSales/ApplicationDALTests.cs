using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.AfterSales;
using Selnotec.Services;
using Selnotec.Services.AfterSales;
using Selnotec.Services.AfterSales.DTO;
using Selnotec.Services.Common.DTO;
using Selnotec.Services.Financy;
using Selnotec.Services.Legacy.AfterSales.DTO;
using Selnotec.Services.Legacy.AfterSales.Faults;
using Selnotec.Services.Legacy.AfterSales.ReturnExchangeQuery;
using Selnotec.Services.Order.AfterSales;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.AfterSales
{
    public class ApplicationDALTests : StandInTest
    {
        public ApplicationDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// FullHead and BareHead values are matched to these names by position, so adding or moving
        /// a column means editing both arrays.
        /// </summary>
        private const string HeadColumns = "AcceptCode,AcceptType,FormCode,ReturnType,NewFormCode,UserID,Province,City,Area,Address,Addressee,ReceiveTime,Phone,MobilePhone,Postalcode,HouseCode,TransferID,PaymentTypeID,Remarks,IsPayByCarriage,IsManualHandling,PromotionDeductions,FreightDeductions,ExpressCompanyId,CalcPriceType,BalancePay,SnapshotId,Status,ReturnSum,ExchangeSum,ReturnCash,ReturnPoints,ExchangePoints,CashOnDeliveryType";
        /// <summary>
        /// Every column is filled. NewFormCode is a string here but must read back as the long
        /// 9002, and the byte and short entries reappear with those types on the mapped DTO.
        /// </summary>
        private static readonly object[] FullHead = { "A100", (byte)2, 9001L, (byte)2, "9002", 55, "广东", "深圳市", "南山区", "科技路1号", "张三", "工作日", "0755", "138", "518000", "H1", "01", "02", "备注", true, false, 5m, 3m, 12, (short)1, true, 88L, (short)10, 100m, 80m, 20m, 10, 5, "1" };
        /// <summary>
        /// Only the code, type, order and status are set, with status -1. The read test expects the
        /// nulls to come back as 0, 0m or an empty string, except Province, which stays null.
        /// </summary>
        private static readonly object[] BareHead = { "A101", (byte)1, 9001L, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, (short)-1, null, null, null, null, null, null };
        /// <summary>
        /// On an exchange line, RelateItemId holds the LineId of the return line it is tied to; 0
        /// means no link.
        /// </summary>
        private const string DetailColumns = "LineId,AcceptCode,OrderLineId,ProductCode,SuitCode,SuitRowNo,ProductName,Unit,Size,Amount,SellPrice,Discount,Points,PointsEarned,Remarks,ReasonID,Reason,RelateItemId,SpecialOfferType";
        private const string InfoColumns = "ApplicationId,OrderId,OrderStyle,ReplacementOrderId,ReturnsCreateTime,Source,SendTime,AcceptTypeId,AcceptTypeName,ReturnsId,ReturnTypeId,ReturnTypeName,StatusName,ExceptionTypeId,StockInTime,ProductSum,UserName,Addressee,OrderSum,CompanyName,AcceptCreateTime,HouseCode,Recorder,Handler,NewOrderId,LoanTypeName,IsLoan,ConfirmTime";
        private static readonly DateTime Day = new DateTime(2026, 12, 1);

        private static DataTable Infos()
        {
            // The second row leaves the optional columns null; when mapped, they become empty
            // strings and DateTime.MinValue.
            return Data.Table(InfoColumns,
                Data.Row("A100", "9001", "普通", "9002", Day, "前台", Day, "1", "便捷", "R100", "2", "换货", "已审核", "3", Day, "2", "u1", "张三", "100", "站点", Day, "H1", "r", "h", "9002", "借", "1", Day),
                Data.Row("A101", "9001", "普通", null, null, "前台", null, "1", "便捷", null, "2", "换货", "已审核", null, null, null, "u1", "张三", null, "站点", null, null, "r", null, null, null, null, null));
        }

        private static ApplicationDTO NewExchange()
        {
            // The exchange line below points at this same object. Once Add assigns this line its
            // LineId, the exchange line can send that id as @RelateItemId.
            var back = new ApplicationReturnDetailDTO { SKUId = "SKU1", Amount = 1, SellPrice = 100m, ReasonId = "R1" };
            var application = new ApplicationDTO { ApplicationType = 1, ReturnType = 2, OrderId = 9001, UpdateTime = Day, Operator = new OperatorDTO { Id = "cs01", IP = "10.0.0.1" } };
            application.ReturnDetails.Add(back);
            application.ExchangeDetails.Add(new ApplicationExchangeDetailDTO { SKUId = "SKU2", Amount = 1, ReturnItem = back });
            // There are two price changes. Add joins them in list order into one log text; each
            // entry names the SKU, the old price and the new price, and ends with a semicolon.
            application.PriceChangeLog.Add(new PriceChangeLogDTO { Sku = "SKU2", OrigPrice = 100m, NewPrice = 80m });
            application.PriceChangeLog.Add(new PriceChangeLogDTO { Sku = "SKU3", OrigPrice = 50m, NewPrice = 40m });
            return application;
        }

        private void DeclareAdd()
        {
            Server.Procedure("ProcAcceptFormInsertEx3", "", call => new Answer { Outputs = { ["@AcceptCode"] = "A100" } });
            // The detail procedure answers 501 for Direction "0" (return lines) and 502 for
            // anything else, so the order of the detail writes shows in which id gets linked.
            Server.Procedure("ProcAcceptDetailInsert", "", call => new Answer { Outputs = { ["@LineId"] = "0".Equals(call["@Direction"]) ? 501L : 502L } });
            Server.Query("INSERT INTO AcceptLog", call => Answer.Affected(1));
        }

        [Fact]
        public void AddWritesHeaderLinesAndPriceLogUnderTheGeneratedCodeInOneUnitOfWork()
        {
            DeclareAdd();
            ApplicationDTO application = NewExchange();

            using (IUnitOfWork unit = Data.UnitOfWork())
            {
                new ApplicationDAL().Add(application);
                unit.Complete();
            }

            Assert.Equal("A100", application.Id);
            Assert.Equal(501L, application.ReturnDetails[0].LineId);
            Request[] r = Server.Requests.ToArray();
            // The header goes first, then the return line, then the exchange line. The exchange
            // line needs the return line's id, so return lines must be written first.
            Assert.Equal(new[] { "ProcAcceptFormInsertEx3", "ProcAcceptDetailInsert", "ProcAcceptDetailInsert" }, r.Take(3).Select(x => x.Text));
            Assert.Equal(9001L, r[0]["@FormCode"]);
            // A return line has no related item, so it sends 0.
            Assert.Equal(new object[] { "A100", "0", 0L }, new[] { r[1]["@AcceptCode"], r[1]["@Direction"], r[1]["@RelateItemId"] });
            // The exchange line's @RelateItemId is 501, the id just produced for the return line.
            Assert.Equal(new object[] { "A100", "1", 501L }, new[] { r[2]["@AcceptCode"], r[2]["@Direction"], r[2]["@RelateItemId"] });
            // The log insert's parameters are the application code, 0, the operator id, the
            // operator IP and the joined price-change text.
            Assert.Equal(new object[] { "A100", 0, "cs01", "10.0.0.1", "SKU2由100改为80;SKU3由50改为40;" }, r[3].Parameters.Select(p => p.Value));
            // All requests, the log included, share one transaction and commit together.
            Assert.Single(r.Select(x => x.TransactionId).Distinct());
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }

        [Fact]
        public void AFailedLineRollsBackTheHeaderAndAReturnOnlyApplicationWritesNoExchangeLinesNorEmptyLog()
        {
            DeclareAdd();
            // Declaring the detail procedure again replaces DeclareAdd's answer, so every line
            // insert now fails with SQL error 547.
            Server.Procedure("ProcAcceptDetailInsert", "", call => Answer.Fail(547, "The INSERT statement conflicted with the FOREIGN KEY constraint."));
            using (IUnitOfWork unit = Data.UnitOfWork())
            {
                // The SqlException surfaces unchanged and the unit is disposed without Complete,
                // so the header already written rolls back too.
                Assert.Throws<SqlException>(() => new ApplicationDAL().Add(NewExchange()));
            }
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));

            // In the second part, a fresh DeclareAdd restores a working detail procedure, and
            // Modify runs outside any unit of work.
            DeclareAdd();
            Server.Procedure("ProcAcceptFormUpdateEx2", "", call => Answer.Affected(1));
            ApplicationDTO application = NewExchange();
            application.Id = "A100";
            // This sets ReturnType 1 while an exchange line is still present, and empties the
            // price log. The assertions below expect neither an exchange line nor a log insert.
            application.ReturnType = 1;
            application.PriceChangeLog.Clear();
            int before = Server.Requests.Count;
            new ApplicationDAL().Modify(application);

            Request[] r = Server.Requests.Skip(before).ToArray();
            // There are exactly two requests: the header update and the single return line with
            // Direction "0".
            Assert.Equal(new[] { "ProcAcceptFormUpdateEx2", "ProcAcceptDetailInsert" }, r.Select(x => x.Text));
            Assert.Equal("A100", r[0]["@AcceptCode"]);
            Assert.Equal("0", r[1]["@Direction"]);
        }

        [Fact]
        public void ReadsMapHeadersAndLinesAndTurnNullColumnsIntoDefaults()
        {
            // The lookup by order number returns two headers, one full and one bare. The lookup by
            // code returns only the full one, and the lookup by new order number returns none.
            Server.Query("WHERE formcode=@FormCode", call => Answer.Rows(Data.Table(HeadColumns, FullHead, BareHead)));
            Server.Query("where AcceptCode=@AcceptCode", call => Answer.Rows(Data.Table(HeadColumns, FullHead)));
            Server.Query("WHERE NewFormCode=@NewFormCode", call => Answer.Rows(Data.Table(HeadColumns)));
            Server.Procedure("ProcAcceptDetailSelect", "", call => Answer.Rows("0".Equals(call["@Direction"])
                ? Data.Table(DetailColumns, Data.Row(501L, "A100", 7001L, "SKU1", "S1", 1, "衬衫", "件", "L", 1, 100m, 10m, 0, 10, "", "R1", "", 0L, ""))
                : Data.Table(DetailColumns, Data.Row(502L, "A100", 7001L, "SKU2", "", 0, "衬衫", "件", "M", 1, 80m, 0m, 0, 8, "", "", "", 501L, "A"))));
            // The reason text is resolved through this lookup by ReasonID, because the detail
            // row's own Reason column is empty.
            Server.Query("where rr.reasonId=@ReasonId", call => Answer.Rows(Data.Table("reasonId,reason", Data.Row("R1", "尺码不合适"))));
            var dal = new ApplicationDAL();

            IList<ApplicationDTO> heads = dal.GetByOrderId("9001");
            ApplicationDTO full = dal.GetById("A100");

            // NewFormCode comes back as the long 9002 and Status as the AcceptStatus cast of 10.
            // Area, delivery type and express company land on DeliveryInfo.
            Assert.Equal(new object[] { "A100", (byte)2, 9001L, (byte)2, 9002L, 55, "南山区", "01", "02", true, 5m, 3m, 12, (short)1, 88L, (AcceptStatus)10, 100m, 20m, 10, 5, "1" },
                new object[] { heads[0].Id, heads[0].ApplicationType, heads[0].OrderId, heads[0].ReturnType, heads[0].NewOrderId, heads[0].UserId, heads[0].DeliveryInfo.Area, heads[0].DeliveryInfo.DeliveryTypeId, heads[0].PaymentTypeId, heads[0].IsPayByCarriage, heads[0].PromotionDeductions, heads[0].FreightDeductions, heads[0].DeliveryInfo.ExpressCompanyId, heads[0].CalcPriceType, heads[0].SnapshotId, heads[0].Status, heads[0].ReturnSum, heads[0].ReturnCash, heads[0].ReturnPoints, heads[0].ExchangePoints, heads[0].CODTypeId });
            // For the bare header, null ReturnType, NewOrderId, SnapshotId and ReturnSum read as
            // zero and the cash-on-delivery type as an empty string, while Province stays null.
            Assert.Equal(new object[] { "A101", (byte)0, 0L, null, 0L, 0m, "", (AcceptStatus)(-1) },
                new object[] { heads[1].Id, heads[1].ReturnType, heads[1].NewOrderId, heads[1].DeliveryInfo.Province, heads[1].SnapshotId, heads[1].ReturnSum, heads[1].CODTypeId, heads[1].Status });
            // GetByOrderId fills headers only; lines are loaded by GetById.
            Assert.Empty(heads[0].ReturnDetails);
            ApplicationReturnDetailDTO back = Assert.Single(full.ReturnDetails);
            // SuitRowNo lands in SuitSerial, and Reason is the looked-up text for R1.
            Assert.Equal(new object[] { 501L, "SKU1", 1, 10m, "尺码不合适" }, new object[] { back.LineId, back.SKUId, back.SuitSerial, back.Discount, back.Reason });
            // Assert.Same checks that the link is the very same object, not a copy with a matching
            // LineId.
            Assert.Same(back, Assert.Single(full.ExchangeDetails).ReturnItem);
            Assert.Equal("A", full.ExchangeDetails[0].SpecialOfferType);
            // An empty result yields null rather than an empty DTO.
            Assert.Null(dal.GetByNewOrderId("9999"));
            // GetSummaryById returns the header without its return lines.
            Assert.Empty(dal.GetSummaryById("A100").ReturnDetails);
            // The new order number is sent as the string it was given.
            Assert.Equal("9999", Server.Requests.Single(x => x.Text.Contains("NewFormCode=@NewFormCode"))["@NewFormCode"]);
            Assert.Equal("R1", Server.Requests.Single(x => x.Text.Contains("rr.reasonId"))["@ReasonId"]);
        }

        [Fact]
        public void TheQueryConditionTakesTheFirstIdOrElseEveryGivenCriterionAndThePagedQueryReturnsCounts()
        {
            // Captures, in call order, the @condition text each query procedure receives.
            var conditions = new List<string>();
            Server.Procedure("SelectReturnExchangeInfoByCondition", "", call => { conditions.Add((string)call["@condition"]); return Answer.Rows(Infos()); });
            Server.Procedure("SelectReturnExchangeInfoPageingByCondition", "", call => { conditions.Add((string)call["@condition"]); return new Answer { Tables = { Infos() }, Outputs = { ["@records"] = 42, ["@pages"] = 5 } }; });
            var dal = new ApplicationDAL();
            // An unrecognised SearchTimeType and empty strings add no clauses, leaving the bare
            // WHERE 1=1.
            var none = new ReturnExchangeQueryDTO { SearchTimeType = 9, Addressee = "", Phone = "", UserName = "", ReturnHouseCode = "" };
            // Every criterion is set. SearchTimeType 1 filters on af.CreateTime, and the
            // apostrophe in the addressee checks that quotes are doubled.
            var all = new ReturnExchangeQueryDTO { SearchTimeType = 1, BeginTime = "2026-12-01", EndTime = "2026-12-02", Addressee = "O'Neil", Phone = "138", UserName = "u1", ReturnHouseCode = "H1", CsNo = "cs01", AcceptType = "1", ReturnType = "2", Status = "360", ExceptionType = "3", PageNo = 2, PageSize = 20 };

            IList<ReturnExchangeInfoDTO> list = dal.GetReturnExchangeInfoByCondition(none);
            dal.GetReturnExchangeInfoByCondition(all);
            // With OrigOrderId set, only the order clause is emitted and ApplicationId and
            // Addressee are ignored. Together with the next two calls, this shows the id
            // precedence OrigOrderId, then ApplicationId, then ReplacementOrderId.
            dal.GetReturnExchangeInfoByCondition(new ReturnExchangeQueryDTO { OrigOrderId = 9001, ApplicationId = 100, Addressee = "x" });
            dal.GetReturnExchangeInfoByCondition(new ReturnExchangeQueryDTO { ApplicationId = 100, ReplacementOrderId = 9002 });
            dal.GetReturnExchangeInfoByCondition(new ReturnExchangeQueryDTO { ReplacementOrderId = 9002 });
            // SearchTimeType 0 switches the time clause to af.AuditTime, and Status "20" gives
            // rfe.Status = 10 instead of the pair produced by "360".
            dal.GetReturnExchangeInfoByCondition(new ReturnExchangeQueryDTO { SearchTimeType = 0, BeginTime = "a", EndTime = "b", Addressee = "", Phone = "", UserName = "", ReturnHouseCode = "", Status = "20" });
            ReturnExchangeInfoPagingDTO page = dal.GetReturnExchangeInfoPageingByCondition(all);

            Assert.Equal("WHERE 1=1", conditions[0]);
            // Phone matches either of the two phone columns, and Status "360" expands to a
            // condition on both of1 and af. Text criteria are quoted while status values are
            // inlined as numbers.
            Assert.Equal("WHERE 1=1 AND af.CreateTime > '2026-12-01' AND af.CreateTime < '2026-12-02' AND of2.Addressee = 'O''Neil' AND (of2.Phone = '138' OR of2.MobilePhone = '138') AND u.UserName = 'u1'"
                + " AND af.HouseCode = 'H1' AND rfe.CsNo = 'cs01' AND af.AcceptType = '1' AND af.ReturnType = '2' AND of1.Status = 20 AND af.Status <=60 AND rfe.ExceptionType = '3'", conditions[1]);
            // ApplicationId is quoted as text, while both order numbers are inlined as numbers.
            Assert.Equal(new[] { "WHERE af.FormCode = 9001", "WHERE af.AcceptCode = '100'", "WHERE af.NewFormCode = 9002", "WHERE 1=1 AND af.AuditTime > 'a' AND af.AuditTime < 'b' AND rfe.Status = 10" }, conditions.Skip(2).Take(4));
            // The paged query builds the identical condition from the same criteria.
            Assert.Equal(conditions[1], conditions[6]);
            Assert.Equal(new object[] { "A100", "9002", Day, "R100", "3", "2", "100", "h", "借", Day }, new object[] { list[0].ApplicationId, list[0].ReplacementOrderId, list[0].SendTime, list[0].ReturnsId, list[0].ExceptionTypeId, list[0].ProductSum, list[0].OrderSum, list[0].Handler, list[0].LoanTypeName, list[0].ConfirmTime });
            // The null columns of the second Infos row map to empty strings and DateTime.MinValue.
            Assert.Equal(new object[] { "", DateTime.MinValue, "", "", "", "", "", "", DateTime.MinValue }, new object[] { list[1].ReplacementOrderId, list[1].SendTime, list[1].ReturnsId, list[1].ExceptionTypeId, list[1].ProductSum, list[1].OrderSum, list[1].Handler, list[1].LoanTypeName, list[1].ConfirmTime });
            // Records and Pages come from the procedure's outputs 42 and 5, PageNo and PageSize
            // are echoed from the criteria, and both rows are mapped.
            Assert.Equal(new object[] { 42, 5, 2, 20, 2 }, new object[] { page.Records, page.Pages, page.PageNo, page.PageSize, page.ReturnItems.Count });
            Assert.Equal(new object[] { 20, 2 }, new[] { Server.Requests.Last()["@pageSize"], Server.Requests.Last()["@pageNo"] });
        }

        [Fact]
        public void CanEditRefusesFrozenCancelledStoredPrintedOrShippedApplications()
        {
            // The query answer captures this: null yields an empty table, and otherwise it is one
            // row of AcceptStatus, OrderStatus, AcceptType, ReturnType and ExceptionStatus in that
            // order.
            object[] status = null;
            Server.Query("SELECT af.Status AcceptStatus", call => Answer.Rows(status == null ? Data.Table("AcceptStatus,OrderStatus,AcceptType,ReturnType,ExceptionStatus") : Data.Table("AcceptStatus,OrderStatus,AcceptType,ReturnType,ExceptionStatus", status)));
            var dal = new ApplicationDAL();
            // Turns each outcome into a string: either the boolean CanEdit result or the message
            // of the ApplicationExclusiveFault it throws.
            Func<object[], string> edit = s =>
            {
                status = s;
                try { return dal.CanEdit("A100").ToString(); }
                catch (ApplicationExclusiveFault fault) { return fault.Message; }
            };

            // A missing row is itself a refusal, raised as a fault rather than returned as false.
            Assert.Equal("没有查到该受理单！", edit(null));
            // ExceptionStatus 30 refuses even though the other values would allow editing.
            Assert.Equal("该受理单有异常，应领取后进行处理，不能直接修改！", edit(Data.Row(10, null, 1, 1, 30)));
            Assert.Equal("该受理单已作废，不能修改！", edit(Data.Row(-1, null, 1, 1, null)));
            // OrderStatus -7 refuses when ReturnType is 2.
            Assert.Equal("[等待系统处理]状态时不允许进行受理单的修改！", edit(Data.Row(10, -7, 1, 2, null)));
            // AcceptStatus 20 refuses when AcceptType is 1, and AcceptStatus 60 refuses when
            // AcceptType is 2.
            Assert.Equal("便捷退货受理单已入库，不允许修改！", edit(Data.Row(20, null, 1, 1, null)));
            Assert.Equal("上门退货单已打印，不允许修改！", edit(Data.Row(60, null, 2, 1, null)));
            // Status 10 with no order status, no exception and AcceptType 1 is editable.
            Assert.Equal("True", edit(Data.Row(10, null, 1, 1, null)));
            // With ReturnType 2, the replacement order's status decides: 20 and -6 refuse, and a
            // null status allows editing.
            Assert.Equal("换出订单已出库，不允许修改！", edit(Data.Row(10, 20, 1, 2, null)));
            Assert.Equal("换出订单已拒收，不允许修改！", edit(Data.Row(10, -6, 1, 2, null)));
            Assert.Equal("True", edit(Data.Row(10, null, 1, 2, null)));
            // Every check is keyed by @AcceptCode alone.
            Assert.All(Server.Requests, x => Assert.Equal("A100", x["@AcceptCode"]));
        }

        [Fact]
        public void CancelReleasesTheSwapOrderAndCancelsTheOnSitePickupOfItsKind()
        {
            Server.Query("UPDATE AcceptForm SET Status = -1", call => Answer.Affected(1));
            Server.Procedure("ProcOrderDetailReleaseForOrderEx1", "", call => Answer.Affected(1));
            Server.Procedure("ProcRedeployUpdateForOrder", "", call => Answer.Affected(1));
            Server.Query("UPDATE OrderThirdParty SET Status = -1", call => Answer.Affected(1));
            Server.Query("update PreRefund set status = -1", call => Answer.Affected(1));
            var dal = new ApplicationDAL();

            dal.Cancel("A100", 2, 2, 9002, "cs01", "10.0.0.1", "张三(cs01)");
            dal.Cancel("A101", 2, 1, 0, "cs01", "10.0.0.1", "张三(cs01)");
            dal.Cancel(null, 1, 1, 0, "cs01", "10.0.0.1", "张三(cs01)");
            dal.CancelOrderThirdParty("A102");

            Request[] r = Server.Requests.ToArray();
            // The four calls produce fifteen requests in all, and the indexes below pick out
            // specific ones.
            Assert.Equal(15, r.Length);
            // The first cancel sends its code, then two requests carrying order 9002. One sends
            // the remark and @rs as DBNull; the other sends @oper -1 and the display name as
            // @CancelBy.
            Assert.Equal(new object[] { "A100", 9002L, "cs01", "取消受理单", DBNull.Value, 9002L, -1, "张三(cs01)" }, new[] { r[0]["@AcceptCode"], r[1]["@FormCode"], r[1]["@oper"], r[1]["@remark"], r[1]["@rs"], r[2]["@FormCode"], r[2]["@oper"], r[2]["@CancelBy"] });
            // The order number is inlined into this statement's text rather than passed as a
            // parameter.
            Assert.Contains("WHERE formCode= 9002 IF(@@ROWCOUNT>0)", r[3].Text);
            Assert.Equal("A100", r[4]["@NoticeCode"]);
            // The second cancel, with 1 as its third argument, issues the on-site pickup
            // cancellation keyed by the application code.
            Assert.Equal("A101", r[8]["@FormCode"]);
            Assert.Contains("客服取消上门退货订单", r[8].Text);
            // The cancel with a null code and no new order still calls the release and redeploy
            // procedures.
            Assert.Equal(new[] { "ProcOrderDetailReleaseForOrderEx1", "ProcRedeployUpdateForOrder" }, new[] { r[11].Text, r[12].Text });
            // For the null code, @AcceptCode goes out as DBNull but @NoticeCode as an empty
            // string. CancelOrderThirdParty sends its code as @FormCode.
            Assert.Equal(new object[] { DBNull.Value, "", "A102" }, new[] { r[10]["@AcceptCode"], r[13]["@NoticeCode"], r[14]["@FormCode"] });
        }

        [Fact]
        public void ExceptionLettersAreAssignedFrozenOnlyWhenDrawnActivatedAndLogged()
        {
            // The status query captures this so the test can move the letter between states: 20
            // lets Freeze proceed, and 30 makes it throw.
            int exceptionStatus = 20;
            // This is swapped on each iteration to feed GetAddHandleTimesResult one
            // HandleTimes/StartDrawTime case at a time.
            DataTable times = null;
            Server.Query("SELECT Status FROM ReturnsFormEx", call => Answer.Scalar(exceptionStatus));
            Server.Query("UPDATE ReturnsFormEx SET", call => Answer.Affected(1));
            Server.Query("SELECT HandleTimes, StartDrawTime", call => Answer.Rows(times));
            Server.Procedure("ProcAddHandleTimes", "", call => new Answer { Outputs = { ["@ReturnInfo"] = 4 } });
            Server.Query("FROM AcceptLog al(NOLOCK)", call => Answer.Rows(Data.Table("LogTxt,EmployeeName,CreateTime", Data.Row("领取", "张三", Day))));
            var dal = new ApplicationDAL();

            // A null CS number is written as an empty @CsNo.
            dal.AssignToCs("A100", null);
            dal.Freeze("A100");
            exceptionStatus = 30;
            // The refused freeze issues no UPDATE, which the five-entry update list below
            // confirms.
            Assert.Throws<ApplicationExclusiveFault>(() => dal.Freeze("A100"));
            dal.ReleaseFrozen("A100");
            dal.AdvanceExceptionAcceptPriority("A100");
            dal.HandleComplete("A100");
            var results = new List<int>();
            // There are four cases: no row, 3 handlings with a draw time tomorrow, 9 handlings,
            // and 3 handlings with a past draw time. They must yield 3, 1, 2 and 0 in that order.
            foreach (DataTable t in new[] { Data.Table("HandleTimes,StartDrawTime"), Data.Table("HandleTimes,StartDrawTime", Data.Row(3, DateTime.Now.AddDays(1))), Data.Table("HandleTimes,StartDrawTime", Data.Row(9, Day)), Data.Table("HandleTimes,StartDrawTime", Data.Row(3, Day)) })
            {
                times = t;
                results.Add(dal.GetAddHandleTimesResult("R100"));
            }
            // Returns the procedure's @ReturnInfo output, here 4.
            int handled = dal.AddHandleTimes("R100", "激活", "cs01", "10.0.0.1");
            ApplicationLogDTO log = Assert.Single(dal.GetApplicationLog("A100"));

            Assert.Equal(new[] { 3, 1, 2, 0 }, results);
            Assert.Equal(4, handled);
            // EmployeeName maps to Operater and CreateTime to LogTime.
            Assert.Equal(new object[] { "领取", "张三", Day }, new object[] { log.LogTxt, log.Operater, log.LogTime });
            // Skips the 25 characters of "UPDATE ReturnsFormEx SET " and keeps the next 12, enough
            // to tell each update apart. Changing the spacing or column order in those statements
            // breaks this.
            string[] updates = Server.Requests.Where(x => x.Text.StartsWith("UPDATE")).Select(x => x.Text.Substring(25, 12)).ToArray();
            // The updates come from assign, freeze, release, raise priority and complete, in call
            // order.
            Assert.Equal(new[] { "CsNo = @CsNo", "Status = 30 ", "Status = 10,", "Priority = P", "Status = 40 " }, updates);
            Assert.Equal("", Server.Requests.First()["@CsNo"]);
            Assert.Equal(new object[] { "R100", "激活", "cs01" }, new[] { Server.Requests.Single(x => x.IsProcedure)["@ReturnsCode"], Server.Requests.Single(x => x.IsProcedure)["@LogTxt"], Server.Requests.Single(x => x.IsProcedure)["@CSNo"] });
        }
        [Fact]
        public void LookupsAnswerFromTheirScalarAndFallBackWhenNothingComesBack()
        {
            object scalar = null;
            // Every lookup shares this answer, which is Answer.Empty while scalar is null and that
            // scalar otherwise. Five lookups are redeclared with specific values before the second
            // pass.
            Func<Call, Answer> answer = call => scalar == null ? Answer.Empty : Answer.Scalar(scalar);
            foreach (string fragment in new[] { "select top 1 AcceptCode", "SELECT COUNT(1) FROM ReturnsForm", "AND ReturnType =@ReturnType", "SELECT T2.TransferFee", "SELECT ReturnsCode FROM ReturnsForm", "SELECT 0 FROM AcceptForm", "SELECT 1 FROM AcceptForm", "SELECT Status FROM ReturnsFormEx" })
            {
                Server.Query(fragment, answer);
            }
            Server.Procedure("ProcExistReturnsBill", "", answer);
            Server.Procedure("ProcGetReturnCashByOrderIdEx", "", answer);
            var dal = new ApplicationDAL();
            Func<object[]> ask = () => new object[]
            {
                dal.GetIdByOrderId("9002"), dal.ExistsCallExchangeInHouse("A100"), dal.ValidateCreate(9001, null, 2), dal.GetTransferFee("A100"), dal.GetReturnsIdByApplicationId("A100"),
                dal.ExistsApplication("A100", AcceptReturnType.HomeReturnAndReexchange), dal.ExistsReturnsFormNotCurrent(9001, "A100"), dal.ExistsOnSiteApplication("9001"),
                dal.GetReturnCashByOrderId("9001", true, 12.5m), dal.GetExceptionalAcceptStatus("A100")
            };

            // In the first pass every lookup gets nothing back and must fall back to an empty
            // string, false, 0m or 0.
            object[] empty = ask();
            Server.Query("select top 1 AcceptCode", call => Answer.Scalar("A100"));
            Server.Query("SELECT ReturnsCode FROM ReturnsForm", call => Answer.Scalar("R100"));
            Server.Query("SELECT T2.TransferFee", call => Answer.Scalar(8.5m));
            Server.Procedure("ProcGetReturnCashByOrderIdEx", "", call => Answer.Scalar(30.25m));
            Server.Query("SELECT Status FROM ReturnsFormEx", call => Answer.Scalar(20));
            // Lookups still using the shared answer now get 1, which the boolean checks read as
            // true.
            scalar = 1;
            object[] found = ask();

            Assert.Equal(new object[] { "", false, false, 0m, "", false, false, false, 0m, 0 }, empty);
            Assert.Equal(new object[] { "A100", true, true, 8.5m, "R100", true, true, true, 30.25m, 20 }, found);
            // The first pass issued ten requests, one per lookup, so skipping ten aligns r with
            // the second pass in the order of ask.
            Request[] r = Server.Requests.Skip(10).ToArray();
            // ValidateCreate sends the order number as a string, a null code as an empty string
            // and the return type as a byte. GetReturnCashByOrderId forwards its flag and its
            // amount.
            Assert.Equal(new object[] { "9002", "9001", "", (byte)2, "9001", true, 12.5m }, new[] { r[0]["@OrderId"], r[2]["@FormCode"], r[2]["@AcceptCode"], r[2]["@ReturnType"], r[8]["@OrderId"], r[8]["@DeductFreight"], r[8]["@m"] });
            // HomeReturnAndReexchange is inlined into the text as AcceptType = 2.
            Assert.EndsWith("AND AcceptType = 2", r[5].Text.Trim());
            Assert.Equal(new object[] { 9001L, "A100" }, new[] { r[6]["@formCode"], r[6]["@applicationId"] });
        }

        [Fact]
        public void ProceduresHandBackTheirOutputsAndTheStatusWritesNameTheApplication()
        {
            // The procedure is declared with its parameter list so that the @records and @pages
            // outputs can be returned.
            Server.Procedure("ProcAcceptFormPagingByConditionEx", "@pCondition nvarchar(4000), @pageSize int, @pageNo int, @records int output, @pages int output",
                call => new Answer { Tables = { Data.Table("AcceptCode", Data.Row("A100")) }, Outputs = { ["@records"] = 21, ["@pages"] = 3 } });
            Server.Procedure("ProcAcceptFormUpdateStationEx", "@FormCode bigint, @StationID int, @Oper nvarchar(20), @Ip nvarchar(30), @Rs bit output", call => new Answer { Outputs = { ["@Rs"] = true } });
            Server.Procedure("ProcAcceptFormAutoCancel", "@FormCode bigint, @Rs bit output", call => new Answer { Outputs = { ["@Rs"] = true } });
            Server.Procedure("ProcOrderSuitSelectByAcceptDetail", "@AcceptCode bigint", call => Data.One("SuitCode", "S1"));
            Server.Procedure("ProcAcceptFormAutoCancelList", "", call => Data.One("FormCode", 9001L));
            foreach (string name in new[] { "ProcAcceptAnalyzeException", "ProcAcceptRejection", "ProcReturnExchangeTransact" })
            {
                Server.Procedure(name, "", call => Answer.Affected(1));
            }
            Server.Query("UPDATE AcceptForm SET Status", call => Answer.Affected(1));
            Server.Query("update Acceptform set NewFormCode", call => Answer.Affected(1));
            var dal = new ApplicationDAL();

            // Outputs 21 and 3 come back through the out parameters, and the result set through
            // the DataSet.
            DataSet page = dal.PagingByCondition("af.Status=10", 20, 2, out int records, out int pages);
            Assert.True(dal.SetStation(9001, 12, "cs01", "10.0.0.1"));
            Assert.True(dal.AutoCancel(9001));
            // The id is sent as the long 100.
            Assert.Equal("S1", dal.GetSuitDetailFromOrderDetail(100).Tables[0].Rows[0]["SuitCode"]);
            Assert.Equal(9001L, dal.AutoCancelList().Tables[0].Rows[0]["FormCode"]);
            dal.AcceptAnalyzeException("R100");
            dal.AcceptRejection("9001");
            dal.ReturnExchangeTransact("A100", "R100");
            // Completed is written as the quoted '90', while Reject writes the unquoted 80.
            dal.UpdateStaus("A100", AcceptStatus.Completed);
            dal.Reject("A100");
            dal.UpdateApplicationNewOrderId("A100", "9002");

            Assert.Equal(new object[] { "A100", 21, 3 }, new object[] { page.Tables[0].Rows[0]["AcceptCode"], records, pages });
            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "af.Status=10", 20, 2 }, r[0].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(new object[] { 9001L, 12, "cs01", "10.0.0.1" }, r[1].Parameters.Take(4).Select(p => p.Value));
            // Each call issues one request in call order, so index 2 is AutoCancel, 3 is the suit
            // lookup, and 5 to 7 are the three action procedures.
            Assert.Equal(new object[] { 9001L, 100L, "R100", "9001", "A100", "R100" }, new[] { r[2]["@FormCode"], r[3]["@AcceptCode"], r[5]["@ReturnsCode"], r[6]["@OrderId"], r[7]["@acceptCode"], r[7]["@ReturnsCode"] });
            Assert.Contains("SET Status = '90' WHERE", r[8].Text);
            Assert.Contains("SET Status = 80 WHERE", r[9].Text);
            Assert.Equal(new object[] { "A100", "A100", "9002" }, new[] { r[9]["@AcceptCode"], r[10]["@AcceptCode"], r[10]["@NewFormCode"] });
        }

        [Fact]
        public void ListsMapTheirRowsToDtos()
        {
            // Picks the summary or the detail table from the @SummaryFlag sent, so the same
            // procedure serves both calls.
            Server.Procedure("ProcGetStationCashPayableEx", "", call => (bool)call["@SummaryFlag"]
                ? Answer.Rows(Data.Table("SequenceNum,CreatedDate,CompanyName,orderCount,TotalAmount,paidamount,cashamount,HouseCode,SendHouseSign,Address", Data.Row(1L, "2026-12-01", "站点", 3, 300m, 100m, 200m, "H1", "1", "路")))
                : Answer.Rows(Data.Table("SequenceNum,orderid,TotalAmount,paidamount,cashamount,SendHouseSign,HouseCode,CompanyName,ReceiptDate,CreatedDate,Address", Data.Row(1L, 9001L, 300m, 100m, 200m, "0", "H1", "站点", Day, Day, "路"))));
            foreach (string name in new[] { "ProcGetReturnExchageInfo", "ProcGetReturnExchageInfoEx", "ProcDrawReturnExchageInfo", "ProcDrawReturnExchageInfoEx" })
            {
                Server.Procedure(name, "", call => Answer.Rows(Infos()));
            }
            Server.Procedure("ProcReturnsDetailSelectByReturnsCode", "", call => Answer.Rows(Data.Table("ProductCode,ProductName,Size,Amount,SellPrice,Discount,SuitCode,SuitRowNo,ProductCodeCom,AmountCom,SellPriceCom,SuitCodeCom,SuitRowNoCom,ReturnPoints,LineId,ReasonId",
                Data.Row("SKU1", "衬衫", "L", 2, 100m, 10m, "S1", 1, "SKU9", 1, 90m, "S9", 2, 5, 7001L, " "), Data.Row("SKU2", "裤子", "M", 1, 50m, 0m, "", 0, "", 0, 0m, "", 0, 0, null, "R1"))));
            Server.Procedure("ProcAcceptGetDetailsOfInStock", "", call => Answer.Rows(Data.Table("ProductCode,ProductName,Size,Amount,unitprice,discount,Points,ReasonId,LineId,SuitCodeCom,SuitRowNoCom", Data.Row("SKU1", "衬衫", "L", 2, 100m, 10m, null, null, 7001L, "S9", 2))));
            Server.Query("where ad.Direction=0 and ad.acceptCode=100", call => Data.One("FormCode", "100"));
            Server.Query("from Acceptform where AcceptCode=@AcceptCode and AcceptType=2", call => Answer.Rows(Data.Table("acceptCode,TotalPrice", Data.Row("A100", 100m))));
            var dal = new ApplicationDAL();
            // The criteria go out positionally: start, end, the station as the string "12", the
            // summary flag and return type -1.
            var criteria = new CashPayableQueryCriteriaDTO { StartDate = Day, EndDate = Day.AddDays(1), Stationid = 12, ReturnType = -1 };

            CashPayableDTO pay = Assert.Single(dal.GetCashPayable(criteria));
            criteria.SummaryFlag = true;
            var sum = Assert.Single(dal.GetCashPayableSum(criteria));
            int infos = dal.GetReturnExchangeInfoByCsNo("cs01", 3).Count + dal.GetReturnExchangeInfoByStaffNo("cs01").Count + dal.DrawReturnExchangeInfo(3, "cs01", "ip").Count + dal.DrawReturnExchangeInfoByStaffNo("cs01", "ip").Count;
            IList<ReturnsDetailDTO> letters = dal.GetReturnsDetail("R100");
            List<ApplicationReturnDetailDTO> lines = dal.GetApplicationReturnsDetail("R100");
            ApplicationReturnDetailDTO inStock = Assert.Single(dal.GetRelatedDetailsOfExceptionalReceipt("A100"));

            // SendHouseSign "0" maps to one label and "1" to the other, so the detail and summary
            // rows expect opposite values.
            Assert.Equal(new object[] { 9001L, "是", Day, "路" }, new object[] { pay.OrderId, pay.SendHouseSign, pay.ReceiptDate, pay.Address });
            Assert.Equal(new object[] { 3, "否", Day }, new object[] { sum.OrderAmount, sum.SendHouseSign, sum.CreatedDate });
            Assert.Equal(new object[] { Day, Day.AddDays(1), "12", false, -1 }, Server.Requests[0].Parameters.Select(p => p.Value));
            // Four info calls return the two Infos rows each.
            Assert.Equal(8, infos);
            // Index 4 is DrawReturnExchangeInfo, after the two cash-payable calls and two info
            // reads; its first argument goes out as @exceptionType.
            Assert.Equal(new object[] { "cs01", "ip", 3 }, new[] { Server.Requests[4]["@csNo"], Server.Requests[4]["@ip"], Server.Requests[4]["@exceptionType"] });
            // Letter details are strings: Amount becomes StockInAmount, and ReturnPoints stays 5.
            Assert.Equal(new[] { "SKU1", "2", "S9", "5" }, new[] { letters[0].ProductId, letters[0].StockInAmount, letters[0].SuitCodeCom, letters[0].ReturnPoints });
            // LineId maps to OrderLineId, with null becoming 0. A blank ReasonId becomes null, and
            // ReturnPoints feeds PointsEarned.
            Assert.Equal(new object[] { 7001L, null, 5, 0L, "R1" }, new object[] { lines[0].OrderLineId, lines[0].ReasonId, lines[0].PointsEarned, lines[1].OrderLineId, lines[1].ReasonId });
            // In-stock lines take SellPrice from unitprice, read null Points as 0, and take the
            // suit from the Com columns.
            Assert.Equal(new object[] { 100m, 0, null, "S9", 2 }, new object[] { inStock.SellPrice, inStock.Points, inStock.ReasonId, inStock.SuitId, inStock.SuitSerial });
            Assert.Equal("100", dal.GetDetailWithForOrder(100).Tables[0].Rows[0]["FormCode"]);
            // Both variants match the same query fragment; only the second one's text must select
            // the reason through ISNULL.
            Assert.Equal("100", dal.GetDetailWithForOrder1(100).Tables[0].Rows[0]["FormCode"]);
            Assert.Contains("ISNULL(rr.Reason,'') AS Reason", Server.Requests.Last().Text);
            // Reads the printable row by code from a query restricted to AcceptType 2.
            Assert.Equal(100m, dal.GetApplicationByIdForPrint("A100").Rows[0]["TotalPrice"]);
            Assert.Equal("A100", Server.Requests.Last()["@AcceptCode"]);
        }
    }
}
