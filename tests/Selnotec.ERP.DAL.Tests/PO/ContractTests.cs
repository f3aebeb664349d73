/*
 * Drives the `Contract` data-access class against the scripted `Server` and checks the requests it
 * sends and the models it fills from canned rows. Helper builders supply one header row (`Header`)
 * and one fully populated contract (`NewContract`), and `DeclareCreate` / `DeclareDetailInserts`
 * register the insert answers used by create and update. The write tests compare transaction ids
 * and outcomes across requests to show which steps share one transaction, which commit and which
 * roll back. The read tests check how null columns become defaults and how criteria are written
 * into condition text. The settlement tests run inside a caller's `Data.UnitOfWork()` and expect
 * every statement in that single transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SqlServerStandIn;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.PO;
using Selnotec.ERP.Model;
using Selnotec.ERP.Model.PO;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.PO
{
    /// <summary>
    /// Each test registers its own answers on `Server` and then reads `Server.Requests` back in
    /// call order.
    /// </summary>
    public class ContractTests : StandInTest
    {
        public ContractTests(StandInFixture fixture) : base(fixture) { }

        private static readonly DateTime Day = new DateTime(2012, 10, 1);

        /// <summary>
        /// The 21 header columns, in the same order as the values that `Header` supplies.
        /// </summary>
        private const string HeaderColumns = "ContractCode,SupplierID,SupplierName,AmountTopRate,AmountBottomRate,ContractTotalMoney,BalanceMode,InTaxRate,GuaranteeDays,GuaranteeMoney,PrePayMoney,PayAfterDays,Recorder,RecordTime,RatifyFlag,Ratifier,RatifyTime,ExecuteStatus,IsPurchaseFinished,PurchaseFinishedDate,BrandId";
        private const string PrePayColumns = "PrepayDetailId,ContractCode,SupplierID,Type,Money,Recorder,RecordTime,Cheque_SerialNo,Remarks,StatusName,Status,ApproveBy,ApproveTime,AssureMoney";
        private const string TermColumns = "SerialNo,TermNameID,ShouldPayDate,ShouldMoney,AlreadyMoney,GatheringFlag,IsMinus,PayInfoSerialNo,Recorder,RecordTime,Ratifier,RatifyTime,RatifyFlag,Comments";

        /// <summary>
        /// Builds one header row for `HeaderColumns`; only code, supplier and PayAfterDays vary,
        /// while RatifyTime and PurchaseFinishedDate stay null and BrandId is 3.
        /// </summary>
        private static object[] Header(string code, int supplierId, short payAfterDays)
        {
            return Data.Row(code, supplierId, "甲", 1.1m, 0.9m, 1000m, (short)1, 0.17m, 30, 50m, 100m, payAfterDays, "z10", Day, (short)1, "审", null, 1, false, null, 3);
        }

        /// <summary>
        /// A contract with one item in every part: two term lines (the second already has
        /// RatifyFlag 1), a plan line whose arrive time is five hours past midnight, and a single
        /// promotion.
        /// </summary>
        private static ContractInfo NewContract()
        {
            return new ContractInfo
            {
                Code = "C1", SupplierID = 7, SupplierName = "甲", TotalMoney = 1000m, Recorder = "z10", RecordTime = Day, BrandId = 3, PurchasePlanId = "PP1", PaymentWay = 1, AgreementConpany = "0", FactoryId = "F1",
                PurchaseProject = new List<ContractPurchaseProjectInfo> { new ContractPurchaseProjectInfo { ProductCode = "P1", ProductName = "z15", UnitPrice = 10m, Amount = 5, ArriveTime = Day, Size = "40" } },
                PayProject = new List<ContractPayProjectInfo> { new ContractPayProjectInfo { ShouldPayDate = Day, ShouldPayRate = 0.3m, ShouldPayMoney = 300m, Comments = "z17", PayTypeId = 1, PayAfterDays = 10, PayModeId = 2 } },
                TermDetail = new List<ContractTermDetailInfo>
                {
                    new ContractTermDetailInfo { Term = new DictInfo(4, "预付"), ShouldPayDate = Day, ShouldMoney = 200m, Recorder = "z10", Comments = "t1" },
                    new ContractTermDetailInfo { Term = new DictInfo(5, "z5"), ShouldPayDate = Day, ShouldMoney = 800m, RatifyFlag = 1 }
                },
                PurchaseProjectPlan = new List<ContractPurchaseProjectInfo> { new ContractPurchaseProjectInfo { ProductCode = "P1", ProductName = "z15", UnitPrice = 10m, Amount = 5, ArriveTime = Day.AddHours(5), Size = "40", ArrivedAmount = 1 } },
                Promotions = new List<ContractPromotionInfo> { new ContractPromotionInfo { StartTime = Day, EndTime = Day.AddDays(30), DeductionRate = 0.05m } }
            };
        }

        /// <summary>
        /// Registers an answer for each detail insert; only the term insert takes an answer from
        /// the caller, so tests can make just that step fail.
        /// </summary>
        private void DeclareDetailInserts(Func<Call, Answer> term)
        {
            Server.Procedure("ProcContract_Purchase_ProjectInsert", "", Answer.Affected(1));
            Server.Procedure("ProcContract_Pay_ProjectInsertEx", "", Answer.Affected(1));
            Server.Procedure("ProcContract_TermDetailInsert", "", term);
            Server.Procedure("ProcContract_Purchase_Project_PlanInsert", "", Answer.Affected(1));
            // The promotion insert answers with the scalar 61, which the code stores as the
            // promotion's Id.
            Server.Query("INSERT INTO ContractPromotion(ContractCode,StartTime,EndTime,DeductionRate)", Answer.Scalar(61m));
        }

        /// <summary>
        /// The header procedure plus every detail insert, as `Create` needs them.
        /// </summary>
        private void DeclareCreate(Func<Call, Answer> term)
        {
            Server.Procedure("ProcContractInsert6", "",
                Answer.Affected(1));
            DeclareDetailInserts(term);
        }

        [Fact]
        public void CreateWritesEveryPartInOneTransaction()
        {
            DeclareCreate(call => Answer.Affected(1));
            var contract = NewContract();

            new Contract().Create(contract);

            var r = Server.Requests;
            // Only one term insert is expected although `NewContract` holds two terms; the second
            // one carries RatifyFlag 1.
            Assert.Equal(new[] { "ProcContractInsert6", "ProcContract_Purchase_ProjectInsert", "ProcContract_Pay_ProjectInsertEx", "ProcContract_TermDetailInsert", "ProcContract_Purchase_Project_PlanInsert" },
                r.Where(q => q.IsProcedure).Select(q => q.Text));
            Assert.Equal("PP1", r[0]["@PurchasePlanId"]);
            // The model property `AgreementConpany` is bound to the parameter `@AgreementCompany`.
            Assert.Equal("0", r[0]["@AgreementCompany"]);
            Assert.Equal(3, r[0]["@BrandId"]);
            Assert.Equal("40", r[1]["@size"]);
            Assert.Equal(2, r[2]["@payModeId"]);
            Assert.Equal(4, r[3]["@TermNameID"]);
            // The plan line's arrive time of midnight plus five hours is sent as midnight, so the
            // time of day is dropped.
            Assert.Equal(Day, r[4]["@ArriveTime"]);
            Assert.Equal(1, r[4]["@InStoreAmount"]);
            // The promotion dates are inlined in sortable 's' format and the rate as 0.05; only
            // the contract code is a parameter.
            Assert.Contains("VALUES(@ContractCode,'" + Day.ToString("s") + "','" + Day.AddDays(30).ToString("s") + "',0.05)", r[5].Text);
            Assert.Equal(61, contract.Promotions[0].Id);
            Assert.All(r, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
            // All six requests share one transaction id and all of them are committed.
            Assert.Single(r.Select(q => q.TransactionId).Distinct());
        }

        [Fact]
        public void CreateRollsBackWhenAPartFails()
        {
            // Error 547 is raised on the term insert, the fourth part written.
            DeclareCreate(call => Answer.Fail(547, "term refused"));

            Assert.ThrowsAny<Exception>(() => new Contract().Create(NewContract()));

            // The failing term insert is the last request, so the plan and promotion inserts are
            // never sent.
            Assert.Equal("ProcContract_TermDetailInsert", Server.Requests.Last().Text);
            // The header and the earlier detail inserts are rolled back along with it.
            Assert.All(Server.Requests, q => Assert.Equal(TransactionOutcome.RolledBack, q.Outcome));
        }

        [Fact]
        public void UpdateRewritesOnlyTheChangedParts()
        {
            Server.Procedure("ProcContractUpdate6", "@ContractCode varchar(20), @AmountTopRate decimal(4,2), @AmountBottomRate decimal(4,2), @ContractTotalMoney decimal(10,2), @BalanceMode smallint, @InTaxRate decimal(6,2), @GuaranteeDays int, @GuaranteeMoney decimal(10,2), @PrePayMoney decimal(10,2), @PayAfterDays smallint, @FactoryId varchar(50), @SupplierID int, @SupplierName varchar(60), @CategoryCode int, @deductionRate decimal(6,3), @BrandId int, @PaymentWay int",
                Answer.Affected(1));
            DeclareDetailInserts(call => Answer.Affected(1));
            Server.Query("delete from Contract_Pay_Project where ContractCode=@ContractCode", Answer.Affected(1));
            Server.Query("delete from Contract_Purchase_Project where ContractCode=@ContractCode", Answer.Affected(1));
            Server.Query("delete from Contract_TermDetail where ContractCode=@ContractCode and GatheringFlag=0 and RatifyFlag=0", Answer.Affected(1));
            Server.Query("delete from ContractPromotion where ContractCode=@ContractCode", Answer.Affected(1));
            Server.Query("INSERT INTO SupplierBill(SupplierId,BillType,BillSum,Recorder,RecordTime,BalanceContractCode,PayInfoSerialNo", Answer.Affected(1));

            var dal = new Contract();
            var changed = NewContract();
            // With all four change flags set, each of those parts is deleted and then rewritten.
            changed.PayProjectChanged = changed.PurchaseProjectChanged = changed.TermDetailChanged = changed.PromotionsChanged = true;
            changed.DisCostForLate = 12.5m;
            changed.DisCostForQuality = 3m;
            dal.Update(changed);
            var first = Server.Requests.ToList();
            dal.Update(NewContract());

            // 11 requests = 1 header update + 4 deletes + 4 inserts (one for each part, with one
            // term line) + 2 supplier bills.
            Assert.Equal(11, first.Count);
            Assert.Equal("C1", first[0]["@ContractCode"]);
            Assert.Equal("F1", first[0]["@FactoryId"]);
            Assert.Equal(1, first[0]["@PaymentWay"]);
            Assert.Equal(3, first[0]["@BrandId"]);
            // `Skip(1)` passes over ProcContractUpdate6; no plan insert appears, so `Update` does
            // not rewrite the plan.
            Assert.Equal(new[] { "ProcContract_Pay_ProjectInsertEx", "ProcContract_Purchase_ProjectInsert", "ProcContract_TermDetailInsert" }, first.Where(q => q.IsProcedure).Skip(1).Select(q => q.Text));
            var bills = first.Where(q => q.Text.StartsWith("INSERT INTO SupplierBill")).ToList();
            // Supplier 7 gets a bill of type 20 for the 12.5 late deduction and one of type 21 for
            // the 3 quality deduction.
            Assert.Contains("values(7, 20, 12.5, @Recorder", bills[0].Text);
            Assert.Contains("values(7, 21, 3, @Recorder", bills[1].Text);
            // The bill's `@RecordTime` is the contract's RecordTime.
            Assert.Equal(Day, bills[1]["@RecordTime"]);
            Assert.All(first, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
            Assert.Single(first.Select(q => q.TransactionId).Distinct());
            // The second update has no change flags and no deductions, so only the header
            // procedure is sent.
            Assert.Equal("ProcContractUpdate6", Server.Requests.Skip(11).Single().Text);
        }

        [Fact]
        public void QueryBuildsConditionsAndKeepsManagedSuppliers()
        {
            var extra = ",PurchasePlanId,FactoryId,FactoryName,CategoryCode,CategoryName,TopCategoryCode,deductionRate,ContractPurchaseNumber,AgreementCompany,PayMentWay,PaymentWayName";
            // The first row fills every extra column; the second row leaves most of them null, to
            // check the defaults.
            Server.Query("group by cp.ContractCode) as v on v.ContractCode=c.ContractCode", Rows(HeaderColumns + extra,
                Header("C1", 7, 40).Concat(Data.Row("PP1", "F1", "z1", 12, "z15", 1, 0.05m, 30, "0", 2, "90天承兑汇票")).ToArray(),
                Header("C2", 8, 0).Concat(Data.Row(null, null, null, null, null, null, 0m, null, "1", null, null)).ToArray()));

            var dal = new Contract();
            // Once a code is given, the condition holds only that code with its quote doubled
            // (r[0]), and the other criteria are not applied.
            var found = dal.Query("C'1", 7, true, Day, Day, 1, 1, true, null);
            // With the list [8], only rows for supplier 8 are kept, which is contract C2.
            var managed = dal.Query("", 0, false, Day, Day, -1, -1, false, new List<int> { 8 });
            // The range opens after midnight of the start date and closes one second before
            // midnight after the end date; 0, 2 and true become RatifyFlag=0, ExecuteStatus=2 and
            // IsPurchaseFinished=1.
            dal.Query(null, 7, true, Day.AddHours(5), Day.AddDays(2).AddHours(5), 0, 2, true, null);

            Assert.Equal(2, found.Count);
            Assert.Equal("PP1", found[0].PurchasePlanId);
            Assert.Equal(1000m, found[0].TotalMoney);
            Assert.Equal(40, found[0].PayAfterDays);
            Assert.Equal(12, found[0].CategoryCode);
            Assert.Equal(30, found[0].ContractPurchaseNumber);
            // Company flag "0" reads as "甲方公司" and "1" as "乙方公司".
            Assert.Equal("甲方公司", found[0].AgreementConpany);
            Assert.Equal(2, found[0].PaymentWay);
            Assert.Equal("90天承兑汇票", found[0].PaymentWayName);
            // A null CategoryCode becomes 0.
            Assert.Equal(0, found[1].CategoryCode);
            Assert.Equal("乙方公司", found[1].AgreementConpany);
            Assert.Equal("C2", managed.Single().Code);
            var r = Server.Requests;
            Assert.EndsWith(" where c.ContractCode='C''1' ", r[0].Text);
            Assert.EndsWith(" where 1=1  order by c.RecordTime  ", r[1].Text);
            Assert.EndsWith(string.Format(" where 1=1  and SupplierId=7 and c.RecordTime>'{0:s}' and c.RecordTime<'{1:s}' and RatifyFlag=0 and ExecuteStatus=2 and IsPurchaseFinished=1 order by c.RecordTime  ",
                Day, Day.AddDays(3).AddSeconds(-1)), r[2].Text);
        }

        [Fact]
        public void GetModelReadsTheContractWithItsDetails()
        {
            // Code C9 finds no header, C3 gets a null BrandId (the first 20 values plus null), and
            // any other code gets the full row.
            Server.Query("select * from [contract] where ContractCode=@ContractCode", c => c["@ContractCode"].Equals("C9") ? Rows(HeaderColumns)
                : Rows(HeaderColumns, c["@ContractCode"].Equals("C3") ? Header("C3", 7, 40).Take(20).Concat(Data.Row((object)null)).ToArray() : Header("C1", 7, 40)));
            Server.Query("select * from Contract_Pay_Project where ContractCode=@ContractCode order by ShouldPayDate", Rows(
                "ShouldPayDate,ShouldPayRate,ShouldPayMoney,Recorder,RecordTime,Ratifier,RatifyTime,Comments,PayTypeId,PayAfterDays,PayModeId",
                Data.Row(Day, 0.3m, 300m, "z10", Day, "审", Day, "c", 1, 10, null)));
            Server.Query("dbo.FuncSelectRemainAmount (@PurchasePlanId,cpp.ProductCode) as RemainAmount", Rows(
                "ProductCode,ProductName,UnitPrice,Amount,ArriveTime,Size,RemainAmount", Data.Row("P1", "z15", 10m, 5, Day, "40", 3), Data.Row("P2", "z14", 20m, 6, Day, "41", null)));
            Server.Query("dbo.FuncSelectRemainAmountForModify (@PurchasePlanId,cpp.ProductCode,cpp.ContractCode)", Rows(
                "ProductCode,ProductName,UnitPrice,Amount,ArriveTime,Size,RemainAmount", Data.Row("P9", "z8", 1m, 1, Day, "L", 0)));
            Server.Query("FROM Contract_Purchase_Project_plan cppp", Rows(
                "AutoId,ProductCode,ProductName,UnitPrice,ArriveTime,Size,Code,Amount,InStoreAmount,OnRoadAmount",
                Data.Row(1, "P1", "z15", 10m, Day, "40", "S1", 5, 2, 1), Data.Row(2, "P2", "z14", 20m, Day, "41", "S2", 6, 6, 0)));
            Server.Query("select * from Contract_TermDetail where ContractCode=@ContractCode order by ShouldPayDate", Rows(TermColumns,
                Data.Row(11, 4, Day, 200m, 50m, (short)1, true, 9, "z10", Day, "审", Day, (short)1, "c"),
                Data.Row(12, 5, Day, 800m, 0m, (short)0, false, null, "z10", Day, null, null, (short)0, null)));
            Server.Query("FROM ContractPromotion WHERE ContractCode=@ContractCode", Rows("PromotionId,StartTime,EndTime,DeductionRate", Data.Row(61, Day, Day.AddDays(30), 0.05m)));

            var dal = new Contract();
            var contract = dal.GetModel("C1");
            // ContractShowStaus 2 makes `GetPurchaseProject` use the ForModify remain-amount
            // query, which returns P9.
            var modify = new ContractInfo { Code = "C1", ContractShowStaus = 2 };
            dal.GetPurchaseProject(modify);

            Assert.Equal(30, contract.PayAfterDays);
            Assert.Null(contract.RatifyTime);
            Assert.Equal(3, contract.BrandId);
            Assert.Equal(1, contract.PayProject.Single().PayModeId);
            // A null RemainAmount reads as 0.
            Assert.Equal(new[] { 3, 0 }, contract.PurchaseProject.Select(p => p.RemainAmount));
            var plan = contract.PurchaseProjectPlan.Single();
            // Only the first plan row is kept, since the second has InStoreAmount equal to Amount;
            // ShowAmount 3 matches Amount 5 less InStoreAmount 2.
            Assert.Equal(3, plan.ShowAmount);
            Assert.Equal("S1", plan.Code);
            Assert.Equal(9, contract.TermDetail[0].PayInfoSerialNo);
            Assert.True(contract.TermDetail[0].IsMinus);
            // A null PayInfoSerialNo reads as 0, while a null RatifyTime stays null.
            Assert.Equal(0, contract.TermDetail[1].PayInfoSerialNo);
            Assert.Null(contract.TermDetail[1].RatifyTime);
            Assert.Equal(61, contract.Promotions.Single().Id);
            Assert.Equal("P9", modify.PurchaseProject.Single().ProductCode);
            // Every request so far, header and details alike, binds @ContractCode to "C1".
            Assert.All(Server.Requests, q => Assert.Equal("C1", q["@ContractCode"]));
            // `modify` has no PurchasePlanId, and it is sent as an empty string.
            Assert.Equal("", Server.Requests.Last()["@PurchasePlanId"]);
            var count = Server.Requests.Count;
            // With false, only the header is read: exactly one more request, and PayProject stays
            // null.
            Assert.Null(new Contract().GetModel("C1", false).PayProject);
            Assert.Equal(count + 1, Server.Requests.Count);
            Assert.Null(dal.GetModel("C9"));
            // The header row for C3 has a null BrandId, which reads as 0.
            Assert.Equal(0, dal.GetModel("C3", false).BrandId);
        }

        [Fact]
        public void ReadsDictionariesPrepaysTermsAndPayments()
        {
            // `Exists` inlines the code with its single quote doubled.
            Server.Query("select count(*) from [Contract] where contractCode='C''1'", Answer.Scalar(1));
            Server.Query("select * from Contract_Pay_Project where ContractCode=@ContractCode", Rows(
                "ShouldPayDate,ShouldPayRate,ShouldPayMoney,Recorder,RecordTime,Ratifier,RatifyTime,Comments,PayTypeId,PayAfterDays,PayModeId",
                Data.Row(Day, 0.3m, 300m, "z10", Day, "审", null, "c", 1, 10, 3)));
            Server.Query("select TermNameID,TermName from TermName", Rows("TermNameID,TermName", Data.Row(4, "预付")));
            Server.Query("select PayModeID,PayModeName from PayModeName", Rows("PayModeID,PayModeName", Data.Row(2, "z13")));
            Server.Query("select InvoiceNameID,InvoiceName from InvoiceName", Rows("InvoiceNameID,InvoiceName", Data.Row(1, "z4")));
            // A DBNull prepay total is returned as 0m.
            Server.Query("select PrePayTotal from PrePay where ContractCode=@ContractCode", Answer.Scalar(DBNull.Value));
            // The first prepay row is fully approved; the second has null approver and null
            // payVerifyTime.
            Server.Query("where p.ContractCode=@ContractCode and status", Rows(PrePayColumns + ",payVerifyTime",
                Data.Row(21, "C1", 7, (short)1, 100m, "z10", Day, 5, "r", "z7", "1", "审", Day, 30m, Day.AddDays(1)),
                Data.Row(22, "C1", 7, (short)1, 50m, "z10", Day, 6, null, "z6", "0", null, null, 0m, null)));
            Server.Query("where supplierId ='7' and status='1'", Rows(PrePayColumns, Data.Row(23, "C2", 7, (short)0, 10m, "z10", Day, 7, "r", "z7", "1", null, null, 0m)));
            Server.Query("where ppi.PayInfoSerialNo='9'", Rows(PrePayColumns, Data.Row(23, "C2", 7, (short)0, 10m, "z10", Day, 7, "r", "z7", "1", null, null, 0m)));
            Server.Procedure("ProcContractGetPaidRecord", "", Data.One("V", "paid"));
            Server.Query("from Contract where SupplierId=7 and RatifyFlag <> 2 and ExecuteStatus<>3", Rows("ContractCode,InTaxRate,AmountTopRate,RatifyFlag,ExecuteStatus", Data.Row("C1", 0.17m, 1.1m, (short)1, (short)2)));
            Server.Query("select distinct convert(varchar(10),ArriveTime,120) from Contract_Purchase_Project", Rows("D", Data.Row("2012-10-01"), Data.Row("2012-10-05")));
            Server.Query("select convert(varchar(10),max(ArriveTime),120) from Contract_Purchase_Project", Answer.Scalar("2012-10-05"));
            Server.Query("WHERE ct.Contractcode = @ContractCode", Rows("ClothesCode,ProductName,Unit,Size,Amount,UnitPrice,InTaxRate,Code", Data.Row("P1", "z15", "z3", "40", 5, 10m, 0.17m, "S1")));
            Server.Query("ContractCode=@ContractCode and RatifyFlag=1 and GatheringFlag<2", Rows("SerialNo,TermNameID,ShouldPayDate,ShouldMoney,AlreadyMoney,Comments", Data.Row(11, 4, Day, 200m, 50m, "c")));
            Server.Query("ContractCode=@ContractCode and RatifyFlag=1 order by", Rows("SerialNo,TermNameID,ShouldPayDate,ShouldMoney,AlreadyMoney,IsMinus,PayInfoSerialNo,Comments",
                Data.Row(11, 4, Day, 200m, 50m, false, null, "c")));
            Server.Query("FROM Contract_TermPayDetail p", Rows("TermDetail_SerialNo,PayModeID,PayModeName,InvoiceNameID,InvoiceName,InvoiceNo,ShouldMoney,AlreadyMoney,ThisMoney,ChequeSerialNo,Recorder,RecordTime,Comments",
                Data.Row(11, 2, "z13", (short)1, "z4", "N1", 200m, 50m, 150m, null, "z10", Day, "c")));
            Server.Query("left outer join PayModeName p on c.PayMode=p.PayModeId", Rows("ChequeSerialNo,PayMode,PaymodeName,ChequeNo,ChequeDate,ShouldMoney,RealMoney,Recorder,RecordTime",
                Data.Row(31, 2, "z13", "CK1", Day, 100m, 90m, "z10", Day)));
            Server.Query("if exists(select 0 from Purchase where Hetong=@ContractCode and status<>-1)", Answer.Scalar(1));
            Server.Query("SELECT LogId,Oper,Desp,LogTime FROM ContractLog", Rows("LogId,Oper,Desp,LogTime", Data.Row(41, "z10", "z9", Day)));
            Server.Query("from Cheque where ContractCode=@ContractCode", Rows("RecordTime,RealMoney,TypeName,Recorder", Data.Row(Day, 90m, "付款", "z10"), Data.Row(Day, 10.5m, "z16", "z10")));
            Server.Query("select top 1 oper from ContractLog", Answer.Scalar("z10"));
            Server.Query("select p.Status from PurchasePlan p(nolock)", Rows("Status", Data.Row(2)));
            Server.Query("select InTaxRate from contract where contractcode=@ContractCode", Rows("InTaxRate", Data.Row(0.17m)));

            var dal = new Contract();
            var contract = new ContractInfo { Code = "C1" };
            Assert.True(dal.Exists("C'1"));
            Assert.Equal(3, dal.GetPayProject("C1").Single().PayModeId);
            Assert.Equal("预付", dal.GetTermDict(true).Single().Name);
            dal.GetTermDict(false);
            Assert.Equal(2, dal.GetPayModeDict(true).Single().Id);
            dal.GetPayModeDict(false);
            Assert.Equal("z4", dal.GetInvoiceDict().Single().Name);
            Assert.Equal(0m, dal.GetPrepayBalance("C1"));
            var prepays = dal.GetPrepay(contract, -1);
            Assert.Equal(Day.AddDays(1), prepays[0].PayVerifyTime);
            Assert.Equal("审", prepays[0].ApproveBy);
            Assert.Null(prepays[1].ApproveBy);
            // A null payVerifyTime becomes `default(DateTime)`, while a null ApproveBy stays null.
            Assert.Equal(default(DateTime), prepays[1].PayVerifyTime);
            dal.GetPrepay(contract, 1);
            Assert.Equal("C2", dal.GetPrepayBySupplier(7, 1).Single().ContractNo);
            Assert.Equal(23, dal.GetPrepayByPayInfoId(9).Single().PrePayDetailId);
            // This `GetPaidRecord` overload runs inside a unit of work.
            using (Data.UnitOfWork())
            {
                Assert.Equal("paid", dal.GetPaidRecord(contract).First());
            }
            Assert.Equal((short)2, dal.GetPurchaseContractBySupplier(7).Single().ExecuteStatus);
            Assert.Equal(1.1m, dal.GetPurchaseContractByObtaTroSupplier(7).Single().AmountTopRate);
            Assert.Equal(new[] { "2012-10-01", "2012-10-05" }, dal.GetPurchaseTimeList("C1"));
            Assert.Equal("2012-10-05", dal.GetMaxPurchaseTime("C1"));
            Assert.Equal("S1", dal.GetPurchaseListByDate("C1", "2012-10-01").Single().Code);
            Assert.Equal(5, dal.GetPurchaseList("C1").Single().Amount);
            Assert.Equal(50m, dal.GetUnpayTerms("C1").Single().AlreadyMoney);
            Assert.Equal(0, dal.GetRatifiedTerms("C1").Single().PayInfoSerialNo);
            var gathered = dal.GetGatherdTerms("C1").Single();
            Assert.Equal(1, gathered.InvoiceType.Id);
            Assert.Equal(0, gathered.ChequeSerialNo);
            Assert.Equal(150m, gathered.ThisMoney);
            Assert.Equal("CK1", dal.GetChequeRecord("C1").Single().ChequeNo);
            Assert.True(dal.HasPurchase("C1"));
            Assert.Equal(41, dal.GetLogs("C1").Single().LogId);
            // Two cheque rows come back, and the out sum adds their RealMoney: 90 + 10.5 = 100.5.
            Assert.Equal(2, dal.GetPaidRecord("C1", out decimal totalSum).Rows.Count);
            Assert.Equal(100.5m, totalSum);
            // True only when the name matches the oper of the latest log row, "z10".
            Assert.True(dal.IsLatestUpdateMan("C1", "z10"));
            Assert.False(dal.IsLatestUpdateMan("C1", "审"));
            // The plan status is returned as a string.
            Assert.Equal("2", dal.GetPurchasePlanStatus("C1"));
            // The stored rate 0.17 is returned as the percentage 17.
            Assert.Equal(17m, dal.GetInTaxRateByContractCode("C1"));

            var r = Server.Requests;
            Assert.Contains(r, q => q.Text.EndsWith(" where TermNameStatus=1 order by TermNameID"));
            Assert.Contains(r, q => q.Text.EndsWith("from TermName  order by TermNameID"));
            Assert.Contains(r, q => q.Text.Contains("PayModeName  where  Status=1  order by"));
            var prepayTexts = r.Where(q => q.Text.Contains("AND s.codetype = '合同结算状态'")).Select(q => q.Text).ToList();
            // GetPrepay with -1 filters out status '-1', and with 1 keeps status '1' only.
            Assert.EndsWith("status!='-1' order by recordTime", prepayTexts[0]);
            Assert.EndsWith("status='1' order by recordTime", prepayTexts[1]);
            Assert.Contains(r, q => q.Text.Contains("where supplierId ='7' and status='1'"));
            Assert.Contains(r, q => q.Text.Contains("where ppi.PayInfoSerialNo='9'"));
            // The date is bound to @Date as the same string that was passed in.
            Assert.Equal("2012-10-01", r.Single(q => q.Text.Contains("@Date")).Parameters.Single(p => p.Key == "@Date").Value);
        }

        [Fact]
        public void RecordsPaymentsRatificationsAndStatuses()
        {
            Server.Procedure("ProcContractTermPayDetailInsert", "@TermDetail_SerialNo int, @PayModeID int, @InvoiceNameID int, @InvoiceNo varchar(50), @ShouldMoney decimal(18,2), @AlreadyMoney decimal(18,2), @ThisMoney decimal(18,2), @Recorder varchar(20), @Comments varchar(200)", Answer.Affected(1));
            Server.Query("update Contract set RatifyFlag=1,RatifyTime=getdate(),Ratifier=@Ratifier", Answer.Affected(1));
            Server.Query("update Contract_TermDetail set RatifyFlag=0,RatifyTime=getdate(),Ratifier=@Ratifier where SerialNo=11", Answer.Affected(2));
            Server.Query("update [contract] set ExecuteStatus=1 where ExecuteStatus=0", Answer.Affected(1));
            Server.Query("update [contract] set ExecuteStatus=0 where ExecuteStatus=1", Answer.Affected(1));
            Server.Procedure("ProcPrePay_DetailInsertEx", "@ContractCode varchar(20), @SupplierID int, @Type smallint, @Money decimal(18,2), @Recorder varchar(20), @Cheque_SerialNo int, @Remarks varchar(200), @Result bit output",
                new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcPrePay_DetailInsert", "",
                new Answer { Outputs = { ["@result"] = 1 } });
            Server.Procedure("ProcChequeInsert", "@PayMode int, @ContractCode varchar(20), @SupplierID int, @ChequeNo varchar(50), @ChequeDate datetime, @ShouldMoney decimal(18,2), @RealMoney decimal(18,2), @Recorder varchar(20), @PrePay decimal(18,2), @ChequeSerialNo int output",
                new Answer { Outputs = { ["@ChequeSerialNo"] = 31 } });
            Server.Query("INSERT INTO ContractLog(ContractCode,Oper,Desp) VALUES(@ContractCode,@Oper,@Desp)", Answer.Affected(1));
            Server.Procedure("ProcPrePay_DetailEdit", "", new Answer { Outputs = { ["@result"] = 0 } });
            Server.Query("update [Contract] set ExecuteStatus=10 where ContractCode=@ContractCode and ExecuteStatus not in (10,-1,0)", Answer.Affected(1));
            Server.Query("update PayInfo set IsPrint='1',Oper=@Oper,OperDate=getdate() where PayInfoSerialNo=@PayInfoSerialNo", Answer.Affected(1));
            Server.Query("update AssureMoney_Detail set ApproveBy = @ApproveBy, ApproveTime = getdate(), Status = 1 where AssureMoneyId = 5", Answer.Affected(1));
            // Assure money id 6 is refused with error 547.
            Server.Query("update AssureMoney_Detail set ApproveBy = @ApproveBy, ApproveTime = getdate(), Status = 1 where AssureMoneyId = 6", Answer.Fail(547, "refused"));
            Server.Query("update AssureMoney_Detail set PayType = @PayType, Status = 0 where AssureMoneyId = 5", Answer.Affected(1));
            Server.Procedure("ProcContract_Purchase_Project_PlanManage", "", Answer.Affected(1));

            var dal = new Contract();
            var contract = new ContractInfo { Code = "C1", SupplierID = 7 };
            dal.InsertTermGathering(new List<ContractTermGatheringInfo>
            {
                new ContractTermGatheringInfo { Term = new ContractTermDetailInfo { SerialNo = 11, ShouldMoney = 200m }, PayMode = new DictInfo(2, ""), InvoiceType = new DictInfo(1, ""), InvoiceNo = "N1", AlreadyMoney = 50m, ThisMoney = 150m, Recorder = "z10", Comments = "c" }
            });
            dal.Ratify("C1", 1, "审");
            // Both serial numbers are updated by a single statement.
            dal.RatifyTerm(new[] { 11, 12 }, 0, "审");
            dal.TransferExecuteStatus("C1", ContractExecuteStatus.Executing);
            dal.TransferExecuteStatus("C1", ContractExecuteStatus.Unexecuted);
            dal.TransferExecuteStatus("C1", (ContractExecuteStatus)5);
            Assert.True(dal.AddPrepay(new PrePayDetailInfo { Contract = contract, Type = 1, Money = 100m, Recorder = "z10", ChequeSerialNO = 5, Remarks = "r" }));
            var cheque = new ChequeInfo { Paymode = new DictInfo(2, ""), Contract = contract, ChequeNo = "CK1", ChequeDate = Day, ShouldMoney = 100m, RealMoney = 90m, Recorder = "z10" };
            // The 10m prepaid part goes to @PrePay, and the output serial 31 is written back to
            // `cheque.SerialNo`.
            dal.AddCheque(cheque, 10m);
            dal.WriteLog("C1", "z10", "z9");
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                Assert.True(dal.AddPrepayDetail(new PrePayDetailInfo { Contract = contract, Type = 1, Money = 60m, Recorder = "z10", ChequeSerialNO = 6, Remarks = "r" }));
                // `@result` 0 gives false; the status argument 1 is sent as @Status.
                Assert.False(dal.ApproveOrCancell(21, "审", 1));
                Assert.Equal(1, dal.Close("C1"));
                // Success returns 0, and the refused id 6 returns 1 without throwing inside the
                // unit of work.
                Assert.Equal(0, dal.UpdateAssureMoneyStatus(5, 1, "审"));
                Assert.Equal(1, dal.UpdateAssureMoneyStatus(6, 1, "审"));
                Assert.Equal(0, dal.UpdateAssureMoneyPayType(5, "1"));
                uow.Complete();
            }
            dal.PayInfoPrintAdd("9", "z2");
            dal.SetPurchaseProjectPlan("C1");

            Assert.Equal(31, cheque.SerialNo);
            var r = Server.Requests;
            var gathering = r.Single(q => q.Text == "ProcContractTermPayDetailInsert");
            Assert.Equal(11, gathering["@TermDetail_SerialNo"]);
            Assert.Equal(150m, gathering["@ThisMoney"]);
            // The gathering insert ran in a transaction that was committed.
            Assert.Equal(TransactionOutcome.Committed, gathering.Outcome);
            Assert.Equal("C1", r.Single(q => q.Text.StartsWith("update Contract set RatifyFlag=1"))["@ContractCode"]);
            Assert.Contains("where SerialNo=12", r.Single(q => q.Text.Contains("SerialNo=11")).Text);
            // Across the three status transitions, only two statements start with either of these
            // prefixes.
            Assert.Equal(2, r.Count(q => q.Text.StartsWith("update [contract]") || q.Text.StartsWith("if ( not exists")));
            Assert.Equal(60m, r.Single(q => q.Text == "ProcPrePay_DetailInsert")["@Money"]);
            Assert.Equal(5, r.Single(q => q.Text == "ProcPrePay_DetailInsertEx")["@Cheque_SerialNo"]);
            Assert.Equal(10m, r.Single(q => q.Text == "ProcChequeInsert")["@PrePay"]);
            Assert.Equal("z9", r.Single(q => q.Text.StartsWith("INSERT INTO ContractLog"))["@Desp"]);
            Assert.Equal(1, r.Single(q => q.Text == "ProcPrePay_DetailEdit")["@Status"]);
            Assert.Equal(9, r.Single(q => q.Text.Contains("IsPrint='1'"))["@PayInfoSerialNo"]);
            Assert.Equal("1", r.Single(q => q.Text.Contains("PayType = @PayType"))["@PayType"]);
            // `SetPurchaseProjectPlan` is the last call, and it binds the lower-case
            // @contractCode.
            Assert.Equal("C1", r.Last()["@contractCode"]);
        }

        private void DeclareAssureMoney(Func<Call, Answer> body)
        {
            // Matches the detail insert that shares one batch with the AssureMoney delete and
            // insert.
            Server.Query("INSERT INTO AssureMoney_Detail ( ContractCode, SupplierID, [PayType], [Money], Recorder, RecordTime, AssureTime, [Status], ApproveBy,", body);
        }

        [Fact]
        public void AssureMoneyIsRecordedInsideItsTransaction()
        {
            DeclareAssureMoney(call => Answer.Affected(3));
            Server.Query("JOIN [Contract] c ON c.ContractCode = amd.ContractCode WHERE 1 = 1 and amd.Status <> -100 and amd.ContractCode='C1'", Data.One("V", "amd"));

            var dal = new Contract();
            dal.AddAssureMoney(0, "7", "C1", -20m, Day, "z10", "z11", "0");
            Assert.Equal("amd", dal.GetAssureMoneyDetail(" and amd.ContractCode='C1'").First());

            var insert = Server.Requests[0];
            // The batch deletes the contract's AssureMoney row and then inserts it; newlines are
            // flattened so the text can be matched.
            Assert.Contains("DELETE FROM AssureMoney WHERE ContractCode = @ContractCode; INSERT INTO AssureMoney", insert.Text.Replace("\n", " "));
            Assert.Equal(-1, insert["@Status"]);
            Assert.Equal(-20m, insert["@Money"]);
            Assert.Equal("7", insert["@SupplierID"]);
            // A nonzero transaction id shows the batch ran in a transaction even without a
            // caller's unit of work.
            Assert.NotEqual(0, insert.TransactionId);
            Assert.Equal(TransactionOutcome.Committed, insert.Outcome);
        }

        [Fact]
        public void AFailedAssureMoneyBatchIsRolledBack()
        {
            DeclareAssureMoney(call => Answer.Fail(547, "refused"));

            Assert.ThrowsAny<Exception>(() => new Contract().AddAssureMoney(0, "7", "C1", 20m, Day, "z10", "z11", "0"));

            Assert.Equal(0, Server.Requests.Single()["@Status"]);
            Assert.Equal(TransactionOutcome.RolledBack, Server.Requests.Single().Outcome);
        }

        [Fact]
        public void SettlementStepsRunInTheCallersUnitOfWork()
        {
            Server.Query("status=2,PayInfoSerialNo='9' WHERE PrepayDetailId in ('1','2') and status = 4", Answer.Affected(2));
            Server.Query("status=2, PayInfoSerialNo='9' WHERE AssureMoneyId in ('3')", Answer.Affected(1));
            Server.Query("UPDATE AssureMoney_Detail SET PayType=2 WHERE AssureMoneyId in ('3')", Answer.Affected(1));
            Server.Query("status=3 WHERE PayInfoSerialNo = 9 and status = 2", Answer.Affected(2));
            Server.Query("UPDATE AssureMoney_Detail SET status=1 WHERE PayInfoSerialNo = 9", Answer.Affected(1));
            Server.Query("Status=4,PayInfoSerialNo= null WHERE PayInfoSerialNo = 9 and status = 2", Answer.Affected(2));
            Server.Query("Status=0,PayInfoSerialNo= 0 WHERE PayInfoSerialNo = 9", Answer.Affected(1));

            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                var dal = new Contract();
                // Each settlement step sends one statement with its ids inlined; the caller's
                // `Complete` commits all seven together.
                dal.SettleBalanceConfirm(new List<string> { "1", "2" }, 9);
                dal.SettleBalanceConfirmByAssureMoney(new List<string> { "3" }, 9);
                dal.SettleBalanceConfirmByAssureMoneyForPrepayCreate(new List<string> { "3" });
                dal.SettleBalanceApprove(9);
                dal.SettleBalanceApproveByAssureMoney(9);
                dal.SettleBalanceDefault(9);
                dal.SettleBalanceDefaultByAssureMoney(9);
                uow.Complete();
            }

            var r = Server.Requests;
            Assert.Equal(7, r.Count);
            Assert.NotEqual(0, r[0].TransactionId);
            Assert.All(r, q => Assert.Equal(r[0].TransactionId, q.TransactionId));
            Assert.All(r, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
        }

        [Fact]
        public void FinishRequiresStoredPurchasesAndAnOpenContract()
        {
            // C0 has an open purchase (count 1); every other code has none.
            Server.Query("select count(*) from Purchase where hetong=@ContractCode and status>=0 and status<2", call => Answer.Scalar((string)call["@ContractCode"] == "C0" ? 1 : 0));
            // The finish update affects no rows for C9.
            Server.Query("update Contract set IsPurchaseFinished=1,ExecuteStatus=2", call => Answer.Affected((string)call["@ContractCode"] == "C9" ? 0 : 1));
            Server.Procedure("ProcContractFinish", "", Answer.Affected(1));

            var dal = new Contract();
            // C0 stops after the count, since unfinished purchases block finishing.
            Assert.False(dal.Finish("C0", true));
            // C9 fails because its update changed nothing.
            Assert.False(dal.Finish("C9", true));
            // With false the contract is marked finished without calling ProcContractFinish.
            Assert.True(dal.Finish("C1", false));
            Assert.True(dal.Finish("C2", true));

            var r = Server.Requests;
            // 1 + 2 + 2 + 3 = 8: C0 count; C9 and C1 count and update; C2 count, update and
            // procedure.
            Assert.Equal(8, r.Count);
            Assert.Equal("C2", r.Single(q => q.Text == "ProcContractFinish")["@contractCode"]);
        }

        [Fact]
        public void UpdatePlanDeletesUpdatesAndInsertsLinesInOneTransaction()
        {
            Server.Query("DELETE FROM Contract_Purchase_Project_Plan WHERE AutoId = 1", Answer.Affected(1));
            Server.Query("UPDATE Contract_Purchase_Project_Plan SET Amount =", Answer.Affected(1));
            Server.Procedure("ProcContract_Purchase_Project_PlanInsert", "", Answer.Affected(1));
            Server.Procedure("ProcContract_Purchase_Project_PlanManage", "", Answer.Affected(1));

            var contract = new ContractInfo
            {
                Code = "C1", SupplierID = 7, PurchaseProjectPlanChanged = true,
                PurchaseProjectPlan = new List<ContractPurchaseProjectInfo>
                {
                    new ContractPurchaseProjectInfo { ID = -1, ProductCode = "P3", UnitPrice = 10m, ShowAmount = 4, ArrivedAmount = 0, ArriveTime = Day },
                    new ContractPurchaseProjectInfo { ID = 3, ProductCode = "P4", UnitPrice = 12.5m, ShowAmount = 4, ArrivedAmount = 2, ArriveTime = Day.AddHours(3) }
                }
            };
            var deleted = new List<ContractPurchaseProjectInfo>
            {
                new ContractPurchaseProjectInfo { ID = 1, ArrivedAmount = 0 },
                new ContractPurchaseProjectInfo { ID = 2, ArrivedAmount = 5, UnitPrice = 8m, ArriveTime = Day },
                new ContractPurchaseProjectInfo { ID = -1 }
            };
            var dal = new Contract();
            dal.UpdatePlan(contract, deleted);
            contract.PurchaseProjectPlanChanged = false;
            // With the flag cleared, this second call sends nothing.
            dal.UpdatePlan(contract, deleted);

            var r = Server.Requests;
            Assert.Equal(5, r.Count);
            Assert.Equal("UPDATE Contract_Purchase_Project_Plan SET Amount = 5, UnitPrice = 8, ArriveTime='2012-10-01 00:00:00' WHERE AutoId = 2", r[1].Text);
            Assert.Equal(4, r[2]["@Amount"]);
            Assert.Equal("UPDATE Contract_Purchase_Project_Plan SET Amount = 6, UnitPrice = 12.5, ArriveTime='2012-10-01 00:00:00' WHERE AutoId = 3", r[3].Text);
            Assert.Equal("ProcContract_Purchase_Project_PlanManage", r[4].Text);
            Assert.All(r, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
            Assert.Single(r.Select(q => q.TransactionId).Distinct());
        }

        [Fact]
        public void PlanSearchBuildsItsConditionFromCriteria()
        {
            Server.Procedure("ProcContract_Purchase_Project_PlanSelect", "@Where nvarchar(2000), @IsGroupBySupplier bit, @IsGroupByTime bit, @IsGroupByClothes bit", Data.One("V", "plan"));

            var dal = new Contract();
            Assert.Equal("plan", dal.SelectPurchaseProjectPlan(Day, Day, 7, 12, "P'1", true, false, true).First());
            dal.SelectPurchaseProjectPlan(Day, Day, 7, 0, "S1", false, true, false);
            dal.SelectPurchaseProjectPlan(Day, Day, 0, 0, null, true, false, false);

            var where = Server.Requests.Select(q => (string)q["@Where"]).ToList();
            // Shared date range: midnight of the start date to one second before midnight after
            // the end date.
            var range = string.Format("WHERE 1=1  AND cpp.ArriveTime>='{0:s}' AND cpp.ArriveTime<='{1:s}'", Day, Day.AddDays(1).AddSeconds(-1));
            // Category 12 matches itself and its child categories, and the product code has its
            // quote doubled.
            Assert.Equal(range + " AND sp.SupplierID = 7 AND (p.CategoryCode IN (SELECT ChildCategoryCode FROM New_Category_Relation WHERE CategoryCode = 12) OR p.CategoryCode = 12) AND cpp.ProductCode = 'P''1'", where[0]);
            Assert.Equal(range + " AND p.ProductCode = 'S1'", where[1]);
            // Zero supplier and category plus a null code leave only the date range.
            Assert.Equal(range, where[2]);
            // The third flag reaches @IsGroupByClothes; in the second call, the second flag
            // reaches @IsGroupByTime.
            Assert.Equal(true, Server.Requests[0]["@IsGroupByClothes"]);
            Assert.Equal(true, Server.Requests[1]["@IsGroupByTime"]);
        }

        [Fact]
        public void ReadsPrintDataPlansAndProducts()
        {
            Server.Procedure("ProcSupplierFinanceStatEx_new2", "", Data.One("V", "all"));
            Server.Procedure("ProcSupplierFinanceStatEx2_new2", "@EmployeeNo varchar(20)", Data.One("V", "mine"));
            // This answer carries four output values and one result table.
            Server.Procedure("ProcContractGetPrintingInfo", "@PayInfoSerialNo int, @InvoiceBalance decimal(18,2) output, @BackSum decimal(18,2) output, @DeductSum decimal(18,2) output, @PayPlan nvarchar(200) output",
                new Answer { Outputs = { ["@InvoiceBalance"] = 1.5m, ["@BackSum"] = 2m, ["@DeductSum"] = 3m, ["@PayPlan"] = "z12" }, Tables = { Data.Table("V", Data.Row("print")) } });
            Server.Procedure("ProcContractPayInfoPrint", "@PayInfoSerialNo int", Data.One("V", "pay"));
            Server.Procedure("ProcContractPrePayPrint", "@PrePayDetailId int", Data.One("V", "prepay"));
            Server.Procedure("ProcGetPayInfo5", "@PayInfoSerialNo varchar(20)", Data.One("V", "info5"));
            Server.Query("select isnull(IsPrint,0) as IsPrint from PayInfo", Rows("IsPrint", Data.Row(true)));
            Server.Query("select isnull(Oper,'') as Oper", Data.One("V", "z2"));
            Server.Procedure("ProcPurchasePlanIdCheck", "@PlanId varchar(20), @Result int output", new Answer { Outputs = { ["@Result"] = 2 } });
            Server.Procedure("ProcPurchasePlanDetailsSelectForContract", "@PlanId varchar(20)", Data.One("V", "detail"));
            Server.Procedure("ProcPurchasePlanDetailsSelectForContractModify", "@PlanId varchar(20), @ContractCode varchar(20)", Data.One("V", "modify"));
            Server.Procedure("ProcPurchasePlanClothesCodeExistsCheck", "@ClothesCode varchar(20), @PlanId varchar(20), @Exists bit output", new Answer { Outputs = { ["@Exists"] = true } });
            Server.Procedure("ProcProductCodeGetByContractCode", "@ContractCode varchar(20)", Data.One("V", "P1"));
            Server.Procedure("ProcUnitPriceGetByContractCodeClothesCode", "@ContractCode varchar(20), @ClothesCode varchar(20)", Data.One("V", 10m));

            var dal = new Contract();
            // An empty employee number selects the procedure without @EmployeeNo.
            Assert.Equal("all", dal.StatCurrentUncompletedPaymentBySupplier("").First());
            Assert.Equal("mine", dal.StatCurrentUncompletedPaymentBySupplier("E1").First());
            Assert.Equal("print", dal.GetPayNoticePrintData(9, out decimal invoiceBalance, out decimal backSum, out decimal deductSum, out string payPlan).First());
            Assert.Equal(new object[] { 1.5m, 2m, 3m, "z12" }, new object[] { invoiceBalance, backSum, deductSum, payPlan });
            Assert.Equal("pay", dal.GetPayNoticePrintData(9).First());
            Assert.Equal("prepay", dal.PrintPrePay(21).First());
            Assert.Equal("info5", dal.GetNonExamineAndApprovePrintInfo("9").First());
            Assert.True(dal.PayInfoIsPrint("9"));
            Assert.Equal("z2", dal.GetPayInfoPrint("9").First());
            Assert.Equal(2, dal.CheckPurchasePlanId("PP1"));
            Assert.Equal("detail", dal.GetPurchasePlanDetailsForContract("PP1").First());
            Assert.Equal("modify", dal.GetPurchasePlanDetailsForContractModify("PP1", "C1").First());
            Assert.True(dal.CheckClothesCodeInPurchasePlan("P1", "PP1"));
            Assert.Equal("P1", dal.GetProductCodeByContractCode("C1").First());
            Assert.Equal(10m, dal.GetUnitPriceByContractCodeClothesCode("C1", "P1").First());

            var r = Server.Requests;
            Assert.Equal("E1", r.Single(q => q.Text == "ProcSupplierFinanceStatEx2_new2")["@EmployeeNo"]);
            Assert.Equal(9, r.Single(q => q.Text == "ProcContractGetPrintingInfo")["@PayInfoSerialNo"]);
            Assert.Equal(21, r.Single(q => q.Text == "ProcContractPrePayPrint")["@PrePayDetailId"]);
            Assert.Equal(9, r.Single(q => q.Text.Contains("IsPrint"))["@PayInfoSerialNo"]);
            Assert.Equal("C1", r.Single(q => q.Text == "ProcPurchasePlanDetailsSelectForContractModify")["@ContractCode"]);
            Assert.Equal("PP1", r.Single(q => q.Text == "ProcPurchasePlanClothesCodeExistsCheck")["@PlanId"]);
            Assert.Equal("P1", r.Single(q => q.Text == "ProcUnitPriceGetByContractCodeClothesCode")["@ClothesCode"]);
        }

        [Fact]
        public void UncompletedPaymentStatisticsMergeTheThreeResultSets()
        {
            // C1 appears twice, and C2 has a null PaidMoney, to test merging and the defaults.
            var rows = Data.Table("ContractCode,SupplierId,SupplierName,TotalMoney,ArrivePrice,PaidMoney,CategoryName,PayAfterDays,ForPayPrice,TermPayAfterDays,AssureMoney,BillSum,UsedBillSum",
                Data.Row("C1", 7, "甲", 1000m, 80m, 20m, "z15", 30, 100m, 45, 6m, 7m, 8m),
                Data.Row("C1", 7, "甲", 1000m, 10m, 0m, "z15", 30, 100m, 45, 6m, 7m, 8m),
                Data.Row("C2", 7, "甲", 500m, 40m, null, "z14", 60, 50m, 15, 0m, 0m, 0m));
            // The second set holds money per contract and the third holds price per supplier.
            Server.Procedure("ProcContractFinanceStatEx_new2", "", Answer.Rows(rows, Data.Table("ContractCode,Money", Data.Row("C1", 5m)), Data.Table("SupplierId,Price", Data.Row(7, 12m))));
            Server.Procedure("ProcContractFinanceStatEx2_new2", "@EmployeeNo varchar(20)", Answer.Rows(rows, Data.Table("ContractCode,Money"), Data.Table("SupplierId,Price")));

            var dal = new Contract();
            DataTable all = dal.StatCurrentUncompletedPayment("");
            DataTable mine = dal.StatCurrentUncompletedPayment("E1");

            Assert.Equal(3, all.Rows.Count);
            // The 13 source columns are reshaped into 18 output columns.
            Assert.Equal(18, all.Columns.Count);
            var first = all.Rows[0].ItemArray;
            // PayAfterDays 30 is shown as the text "30天".
            Assert.Equal("30天", first[7]);
            Assert.Equal(5m, first[9]);
            Assert.Equal(55m, first[10]);
            // The supplier price 12 appears on the first row for supplier 7 only; row three, also
            // supplier 7, shows 0.
            Assert.Equal(12m, first[11]);
            Assert.Equal(45m, first[12]);
            // The value matches UsedBillSum 8, carried as text.
            Assert.Equal("8", first[15]);
            // The repeated C1 row has its contract code and supplier blanked out.
            Assert.Equal("", all.Rows[1][0]);
            Assert.Equal("", all.Rows[1][1]);
            Assert.Equal(0m, all.Rows[2][11]);
            Assert.Equal(40m, all.Rows[2][10]);
            // Empty second and third sets give 0 in both merged columns.
            Assert.Equal(0m, mine.Rows[0][9]);
            Assert.Equal(0m, mine.Rows[0][11]);
            Assert.Equal("E1", Server.Requests[1]["@EmployeeNo"]);
        }
    }
}
