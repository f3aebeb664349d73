/*
 * Tests the Purchase DAL across all its methods. The first test writes one purchase through its
 * status steps; the next reads lists and figures. Others check the WHERE clauses built from
 * criteria and the transactional multi-line in-store. Each test scripts answers for procedure
 * names or SQL fragments, calls the DAL, and then reads Server.Requests for parameters, generated
 * SQL text, and commit or rollback outcomes. Many methods build SQL by concatenation, so the
 * inputs include single quotes (J'2, O'K, C'2), and the assertions expect them doubled in the
 * text. The last test covers how DBNull outputs and empty or null results are mapped to zero, an
 * empty string or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.Model.PO;
using Selnotec.Domain.Repository;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests
{
    public class PurchaseTests : StandInTest
    {
        public PurchaseTests(StandInFixture fixture) : base(fixture) { }

        private const string StoreParameters = "@PurchaseCode varchar(20), @HouseAdmin nvarchar(20), @Result bit output";
        private const string MultiInStoreParameters = "@purchaseCode varchar(20), @productCode varchar(20), @houseCode varchar(20), @locationNo varchar(20), @amount int, @isQuality bit, @oper nvarchar(20), @rs int output";
        /// <summary>
        /// CheckProduct copies both outputs into its out parameters.
        /// </summary>
        private const string CheckProductParameters = "@ProductCode varchar(20), @Amount int output, @ArriveTime varchar(20) output";

        /// <summary>
        /// Runs one purchase through the add, edit, cancel, pass, arrival, store, adjust and pay
        /// calls, then checks what each step sent.
        /// </summary>
        [Fact]
        public void WritesAPurchaseThroughItsSteps()
        {
            // The procedure creates the purchase code and returns it through the @PurchaseCode
            // output, and Add returns that string.
            Server.Procedure("ProcPurchaseInsertThree",
                "@HouseCode varchar(20), @SupplierID int, @SupplierName nvarchar(60), @ByPeople nvarchar(20), @Remark nvarchar(200), @Maker nvarchar(20), @ArriveTime datetime, @Hetong varchar(20), @TargetSupplierID int, @IsLast bit, @Status int, @FactoryID varchar(50), @PurchaseCode varchar(20) output, @ContractDate varchar(10), @IsBackRepair bit, @ReceivingHouse varchar(20), @Boxs int, @OrderState int",
                new Answer { Outputs = { ["@PurchaseCode"] = "J100" } });
            Server.Query("UPDATE Purchase SET Remark=@Remark", Answer.Affected(1));
            Server.Procedure("ProcPurchaseCancel2", "@PurchaseCode varchar(20), @Oper nvarchar(20)", Answer.Affected(1));
            Server.Procedure("ProcPurchasePass", "@PurchaseCode varchar(20), @Manager nvarchar(20)", Answer.Affected(1));
            Server.Query("UPDATE Purchase SET Status=11,ArriveConfirmTime=getdate()", Answer.Affected(1));
            Server.Procedure("ProcPurchaseStore", StoreParameters, new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcPurchaseMoveToSmallHouse", StoreParameters, new Answer { Outputs = { ["@Result"] = false } });
            Server.Procedure("ProcPurchaseStoreSample", StoreParameters, new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcPurchaseStoreHongchong", "@PurchaseCode varchar(20), @HouseCode varchar(20), @Maker nvarchar(20), @Reason nvarchar(200), @Result int output",
                new Answer { Outputs = { ["@Result"] = 2 } });
            // RequestPay writes the codes into the SQL as quoted literals, so J'2 appears as
            // 'J''2'. It moves PayState from 0 to 1.
            Server.Query("update Purchase set PayState=1,PayTime=getdate() where PurchaseCode in ('J1','J''2') and PayState=0", Answer.Affected(2));
            // Pay moves PayState from 1 to 2 and writes the cashier inline as 'O''K'. Each WHERE
            // touches only rows in the preceding pay state.
            Server.Query("update Purchase set PayState=2,Cashier='O''K',PayTime=getdate() where PurchaseCode in ('J1') and PayState=1", Answer.Affected(1));
            Server.Procedure("ProcPurchaseDetailAdjust", "@IfFirst int, @PurchaseCode varchar(20), @Type int, @OldVal decimal(18,2), @NewVal decimal(18,2), @ProductCode varchar(20), @Oper nvarchar(20), @Result bit output",
                new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcPurchaseDetailAdjustJudge", "@PurchaseCode varchar(20), @ProductCode varchar(20), @BoxType int, @Result bit output", new Answer { Outputs = { ["@Result"] = false } });
            // UpdateContractCode returns the procedure's return status (1 here) as its result.
            Server.Procedure("ProcPurchaseUpdateContractCode", "@PurchaseCode varchar(20), @ContractCode varchar(20)", new Answer { ReturnStatus = 1 });
            Server.Query("INSERT INTO PurchaseLog(PurchaseCode,Type,Oper,Desp,LogTime,ProductCode,OldValue,NewValue)", Answer.Scalar(3m));
            Server.Procedure("ProcPurchaseMultiInStore", MultiInStoreParameters, new Answer { Outputs = { ["@rs"] = 1 } });
            Server.Procedure("ProcPurchaseMultiInStoreSure", "", Answer.Affected(1));

            var dal = new Purchase();
            var arrive = new DateTime(2012, 7, 1);
            // The contract date goes in as a DateTime and is sent as yyyy-MM-dd text in
            // @ContractDate, as asserted below.
            Assert.Equal("J100", dal.Add("H1", 7, "z5", "z1", "z3", "丙", arrive, "C1", 8, true, 0, "F1", new DateTime(2012, 6, 5), false, "T1", 3, 1));
            dal.Edit("J100", "改", arrive, "T2", 4);
            dal.Cancel("J100", "丙");
            dal.Pass("J100", "z6");
            // The third argument is sent as @ArriveConfirmComment on the Status=11 update.
            dal.ConfirmArriving("J100", "丙", "z2");
            Assert.True(dal.InStore("J100", "z4"));
            // This call uses the same parameters as InStore but reads false from @Result.
            Assert.False(dal.InStoreAndAutoRedeploy("J100", "z4"));
            Assert.True(dal.InStoreSample("J100", "z4"));
            Assert.Equal(2, dal.HongChongInStore("J100", "H1", "丙", "z7"));
            dal.RequestPay(new List<string> { "J1", "J'2" });
            dal.Pay(new List<string> { "J1" }, "O'K");
            Assert.True(dal.AdjustDetail(1, "J100", 2, 10m, 9.5m, "P1", "丙"));
            Assert.False(dal.JudgeDetail("J100", "P1", 1));
            Assert.Equal(1, dal.UpdateContractCode("J100", "C2"));
            // WriteLog, MultiInStroe and MultiInStoreSure run in this one unit of work, which is
            // completed only after all three calls have returned.
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                dal.WriteLog(new PurchaseLog { PurchaseCode = "J100", Type = "改价", Oper = "丙", Desp = "d", ProductCode = "P1", OldValue = 10m, NewValue = 9.5m });
                // The single-line overload returns the @rs output, 1 here.
                Assert.Equal(1, dal.MultiInStroe("J100", "P1", "H1", "L1", 5, true, "丙"));
                dal.MultiInStoreSure("J100", "z4");
                uow.Complete();
            }

            var r = Server.Requests;
            var add = r.Single(q => q.Text == "ProcPurchaseInsertThree");
            Assert.Equal("F1", add["@FactoryID"]);
            Assert.Equal("2012-06-05", add["@ContractDate"]);
            Assert.Equal("T1", add["@ReceivingHouse"]);
            Assert.Equal(1, add["@OrderState"]);
            // The edit statement is found by its Remark assignment. It carries the receiving house
            // and the box count passed to Edit.
            var edit = r.Single(q => q.Text.StartsWith("UPDATE Purchase SET \nRemark") || q.Text.Contains("Remark=@Remark"));
            Assert.Equal("T2", edit["@ReceivingHouseCode"]);
            Assert.Equal(4, edit["@Boxs"]);
            Assert.Equal("z2", r.Single(q => q.Text.Contains("Status=11"))["@ArriveConfirmComment"]);
            Assert.Equal("z7", r.Single(q => q.Text == "ProcPurchaseStoreHongchong")["@Reason"]);
            var adjust = r.Single(q => q.Text == "ProcPurchaseDetailAdjust");
            Assert.Equal(9.5m, adjust["@NewVal"]);
            Assert.Equal("丙", adjust["@Oper"]);
            Assert.Equal("C2", r.Single(q => q.Text == "ProcPurchaseUpdateContractCode")["@ContractCode"]);
            Assert.Equal(9.5m, r.Single(q => q.Text.Contains("INSERT INTO PurchaseLog"))["@NewValue"]);
            var multi = r.Single(q => q.Text == "ProcPurchaseMultiInStore");
            Assert.Equal("L1", multi["@locationNo"]);
            Assert.Equal(true, multi["@isQuality"]);
            Assert.Equal("z4", r.Single(q => q.Text == "ProcPurchaseMultiInStoreSure")["@oper"]);
        }

        /// <summary>
        /// Each read answers one row tagged with a letter, so First() identifies which query ran.
        /// The other assertions check out values, totals and the SQL text built from lists.
        /// </summary>
        [Fact]
        public void ReadsPurchasesAndTheirFigures()
        {
            // View writes the code inline, so J'1 is sent as 'J''1'.
            Server.Query("SELECT * FROM Purchase WHERE PurchaseCode='J''1'", Rows("PurchaseCode", Data.Row("J'1")));
            Server.Procedure("ProcPurchaseSelectPassedOfStorehouse", "@HouseCode varchar(20)", Data.One("V", "J1"));
            Server.Procedure("ProcPurchaseCheckProduct", CheckProductParameters, new Answer { Outputs = { ["@Amount"] = 6, ["@ArriveTime"] = "2012-07-01" } });
            Server.Query("AND (p.SupplierID = 7) AND (p.HeTong IN ('C1','C''2'))", Data.One("V", "A"));
            Server.Query("SELECT pnd.*,nps.ProductSerialName FROM", Data.One("V", "B"));
            Server.Query("ORDER BY PND.HeTong,pnd.PurchaseCode,pnd.Color", Data.One("V", "C"));
            Server.Query("GROUP BY pnd.HeTong,pnd.PurchaseCode,pnd.productserialcode,pnd.UnitPrice,nps.ProductSerialName", Data.One("V", "D"));
            Server.Query("SELECT p.*,sci.CodeDesc FROM Purchase p LEFT JOIN dbo.StatusCodeInfo AS sci ON p.PayState = sci.CodeNo AND sci.CodeType = '采购单结算状态' where p.Status=2", Data.One("V", "E"));
            Server.Query("SELECT distinct p.*,sci.CodeDesc", Data.One("V", "F"));
            // sumQualityAndBrokenByPurchases writes the codes inline. An empty list returns null
            // without any query.
            Server.Query("as sumQuality,sum(isnull(pd.broken,0)) as sumBroken from PurchaseDetailPlus as pd (nolock) where pd.PurchaseCode in ('J1','J2')", Data.One("V", 9));
            Server.Query("as 上架时间 FROM", Data.One("V", "G"));
            // Search returns two tables, and the assertion reads 30m from the S column of the
            // second one.
            Server.Query("case IsBackRepair when 1 then '返修品' end IsBackRepair1", Answer.Rows(Data.Table("PurchaseCode", Data.Row("J1")), Data.Table("Q,S", Data.Row(3, 30m))));
            Server.Query("min(ArriveConfirmTime) 到货时间", Data.One("V", "H"));
            Server.Query("p.OriginalPurchaseCode 红冲原始单号", Data.One("V", "I"));
            Server.Procedure("ProcPurchaseDetailQueryPerMonth", "", Data.One("V", "J"));
            Server.Query("Amount*UnitPrice as 小计 from Purchase p,PurchaseDetail d where p.PurchaseCode=d.PurchaseCode and status=11", Data.One("V", "K"));
            Server.Query("and status=0 and HouseCode = 'H1'", Data.One("V", "L"));
            // The paging procedure returns both a table and the @Records and @Pages outputs, which
            // PagingFinishClothes passes back through its out parameters.
            Server.Procedure("ProcPurchaseFinishClothesPaging", "@Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output, @Pages int output",
                new Answer { Outputs = { ["@Records"] = 45, ["@Pages"] = 3 }, Tables = { Data.Table("PurchaseCode", Data.Row("J1")) } });
            Server.Procedure("ProcPurchaseFinishClothesStat", "@Condition nvarchar(2000)", Data.One("V", "M"));
            Server.Procedure("ProcPurchaseFinishClothesList", "@Condition nvarchar(2000)", Data.One("V", "N"));
            Server.Query("status=2 and Hetong='C1' order by StoreTime", Data.One("V", "O"));
            // SumByContract adds TotalSum across the rows (10 + 5.5 = 15.5). With these IsLast
            // values of 0 and 1, it reports lastIn as true.
            Server.Procedure("ProcContractGetOrderIn3", "", Rows("TotalSum,IsLast", Data.Row(10m, 0), Data.Row(5.5m, 1)));
            Server.Query("select count(*) from Purchase where hetong='C1' and IsLast=1 and status<>-1", Answer.Scalar(1));
            Server.Query("sum(UnitPrice)  priceDiff", Data.One("V", "P"));
            Server.Procedure("ProcPurchaseGetStoreInfosByCode", "", Data.One("V", "Q"));
            Server.Procedure("ProcContractGetOrderIn_Ex", "", Data.One("V", "R"));
            Server.Query("select count(*) from PurchaseLog where purchaseCode='J1' and type='改价' and Oper='丙'", Answer.Scalar(1));
            // IsEverStored picks its query by the flag: true checks the product code directly, and
            // false goes through Clothes. The scalar 1 or 0 becomes the bool.
            Server.Query("p.status=2 and productcode ='P1') select 1 else select 0", Answer.Scalar(1));
            Server.Query("(select clothesCode from Clothes where ProductCode='S1')) select 1 else select 0", Answer.Scalar(0));
            Server.Query("WHERE PurchaseCode='J1' and ProductCode in('P1','P2') GROUP BY PurchaseCode,ProductCode", Data.One("V", "S"));
            Server.Query("FROM dbo.PurchaseDetailPlus WHERE PurchaseCode='J1' GROUP BY PurchaseCode", Data.One("V", "T"));
            // GetPurchaseDetailAmount reads one line's amount when given a product code and the
            // purchase total when not.
            Server.Query("SELECT isnull(Amount,0) as Amount FROM dbo.PurchaseDetail WHERE PurchaseCode='J1' and productCode='P1'", Rows("Amount", Data.Row(4)));
            Server.Query("SELECT SUM(isnull(Amount,0)) as Amount FROM dbo.PurchaseDetail WHERE PurchaseCode='J1'", Rows("Amount", Data.Row(12)));
            Server.Procedure("ProcPurchaseExceedReason", "@ContractCode varchar(20), @PurchaseCode varchar(20), @ProductCode varchar(20), @Index int", Data.One("V", "U"));

            var dal = new Purchase();
            using (var reader = dal.View("J'1"))
            {
                Assert.True(reader.Read());
            }
            Assert.Equal("J1", dal.GetPassedOfStoreHouse("H1").First());
            Assert.True(dal.CheckProduct("P1", out int amount, out string arriveTime));
            Assert.Equal(6, amount);
            Assert.Equal("2012-07-01", arriveTime);
            Assert.Equal("A", dal.SearchPurchaseAndBackTrack(7, new List<string> { "C1", "C'2" }).First());
            var codes = new List<string> { "J1" };
            var back = new List<string> { "B1" };
            Assert.Equal("B", dal.SearchDetailPurchaseAndBackTrack(codes, back).First());
            Assert.Equal("C", dal.GroupPurchaseDetailAndBackTrackDetailByColor(codes, back).First());
            Assert.Equal("D", dal.GroupPurchaseDetailAndBackTrackDetailBySerial(codes, back).First());
            // Each of the three backtrack methods sends exactly one query containing this filter.
            Assert.Equal(3, Server.Requests.Count(x => x.Text.Contains("WHERE b.[Status]=-3 AND")));
            Assert.Equal("E", dal.SearchPurchase(" where p.Status=2").First());
            Assert.Equal("F", dal.SearchPurchaseCheckDetail(" where 1=1").First());
            Assert.Equal(9, dal.sumQualityAndBrokenByPurchases(new List<string> { "J1", "J2" }).First());
            // An empty list returns null instead of querying.
            Assert.Null(dal.sumQualityAndBrokenByPurchases(new List<string>()));
            Assert.Equal("G", dal.SearchPurchasePlus(" and 1=1").First());
            Assert.Equal(30m, dal.Search(" where p.Status=2").Tables[1].Rows[0][1]);
            Assert.Equal("H", dal.ExportSum(" where Status=2").First());
            Assert.Equal("I", dal.ExportDetail(" where Status=2").First());
            // The end date is sent as yyyy-MM-dd HH:mm:ss text in @InStoreTimeEnd.
            Assert.Equal("J", dal.ExportDetailPerMonth(" and 1=1", "P1", new DateTime(2012, 1, 1), new DateTime(2012, 2, 1)).First());
            Assert.Equal("K", dal.ExportNonDeliveryDetail(11).First());
            Assert.Equal("L", dal.ExportNonDeliveryDetailSample(0, "H1").First());
            Assert.Equal("J1", dal.PagingFinishClothes(" and 1=1", 20, 2, out int records, out int pages).First());
            Assert.Equal(45, records);
            Assert.Equal(3, pages);
            Assert.Equal("M", dal.StatFinishClothes(" and 1=1").First());
            Assert.Equal("N", dal.ListFinishClothes(" and 1=1").First());
            Assert.Equal("O", dal.ListByContract("C1").First());
            Assert.Equal(2, dal.SumByContract("C1", out decimal totalSum, out bool lastIn).Rows.Count);
            Assert.Equal(15.5m, totalSum);
            Assert.True(lastIn);
            Assert.True(dal.LastInputed("C1"));
            Assert.Equal("P", dal.GetBalanceDetail("J1").First());
            using (Data.UnitOfWork())
            {
                Assert.Equal("Q", dal.GetPurchaseStoreInfosByCode("J1").First());
            }
            // The true flag reaches ProcContractGetOrderIn_Ex as @ContainOnRoad 1.
            Assert.Equal("R", dal.SumByProduct("C1", true).First());
            Assert.True(dal.IsOperatedBy("J1", "改价", "丙"));
            Assert.True(dal.IsEverStored("P1", true));
            Assert.False(dal.IsEverStored("S1", false));
            // The product codes arrive already quoted and are placed straight into the IN list.
            Assert.Equal("S", dal.GetPurchasePlus("J1", "'P1','P2'").First());
            Assert.Equal("T", dal.GetPurchasePlus("J1").First());
            Assert.Equal(4, dal.GetPurchaseDetailAmount("J1", "P1"));
            Assert.Equal(12, dal.GetPurchaseDetailAmount("J1"));
            // The first argument goes to @Index, and the rest go to the contract, purchase and
            // product codes.
            Assert.Equal("U", dal.PurchaseExceedReason(2, "C1", "J1", "P1").First());

            var r = Server.Requests;
            Assert.Equal(new object[] { 20, 2 }, new[] { r.Single(q => q.Text == "ProcPurchaseFinishClothesPaging")["@PageSize"], r.Single(q => q.Text == "ProcPurchaseFinishClothesPaging")["@PageNo"] });
            var month = r.Single(q => q.Text == "ProcPurchaseDetailQueryPerMonth");
            Assert.Equal("2012-02-01 00:00:00", month["@InStoreTimeEnd"]);
            Assert.Equal(1, r.Single(q => q.Text == "ProcContractGetOrderIn_Ex")["@ContainOnRoad"]);
            var exceed = r.Single(q => q.Text == "ProcPurchaseExceedReason");
            Assert.Equal("J1", exceed["@PurchaseCode"]);
            Assert.Equal(2, exceed["@Index"]);
            Assert.Contains("pd.PurchaseCode in ('J1')", r.Single(q => q.Text.Contains("SELECT pnd.*")).Text);
            Assert.Contains("bd.BacktrackCode in ('B1')", r.Single(q => q.Text.Contains("SELECT pnd.*")).Text);
        }

        /// <summary>
        /// An employee number that is neither null nor empty adds the EmployeeSupplier subquery,
        /// and a non-empty house list adds an IN filter. In ListByStatusBySupplier, a nonzero
        /// supplier id adds a supplier match. An empty, null or zero value adds nothing.
        /// </summary>
        [Fact]
        public void StatusListsBuildConditionsFromCriteria()
        {
            Server.Query("select P.*,P.Hetong as ContractCode,f.FactoryName from Purchase p", Data.One("V", "J1"));

            var dal = new Purchase();
            var houses = new List<string> { "H1", "H2" };
            // E'1 goes into the subquery with its quote doubled.
            Assert.Equal("J1", dal.ListByStatus(1, "E'1", houses).First());
            dal.ListByStatus(1, "", new List<string>());
            dal.ListByStatusBySupplier(2, "E1", houses, 7);
            dal.ListByStatusBySupplier(2, null, new List<string>(), 0);
            dal.ListByStatusAndHouse(3, "E1", "H1");
            dal.ListByStatusAndHouse(3, "", "H'1");

            // Keeps the text after the first "where " that follows f.FactoryID, so each entry is
            // one call's generated condition, in call order.
            var where = Server.Requests.Select(q => q.Text.Substring(q.Text.IndexOf("where ", q.Text.IndexOf("f.FactoryID")) + 6)).ToList();
            Assert.Equal(" p.status=1  and SupplierId in (select SupplierId from EmployeeSupplier where EmployeeNo='E''1')  and p.HouseCode in ('H1','H2') order by CreateTime", where[0]);
            Assert.Equal(" p.status=1   order by CreateTime", where[1]);
            Assert.Equal(" p.status=2  and (p.SupplierID='7' or p.RelateSupplierID='7')  and SupplierId in (select SupplierId from EmployeeSupplier where EmployeeNo='E1')  and p.HouseCode in ('H1','H2') order by CreateTime", where[2]);
            // With a null employee number, no houses and supplier 0, only the status remains,
            // along with the spaces the skipped clauses leave behind.
            Assert.Equal(" p.status=2    order by CreateTime", where[3]);
            // ListByStatusAndHouse compares a single house with = instead of IN and adds no ORDER
            // BY.
            Assert.Equal(" p.status=3  and SupplierId in (select SupplierId from EmployeeSupplier where EmployeeNo='E1') and  p.HouseCode='H1'", where[4]);
            Assert.Equal(" p.status=3  and  p.HouseCode='H''1'", where[5]);
        }

        /// <summary>
        /// SearchToCheckIn returns null for an empty house list without querying. It adds
        /// SupplierId only when the id is nonzero.
        /// </summary>
        [Fact]
        public void CheckInSearchNeedsHousesAndFiltersBySupplier()
        {
            Server.Query("sum(pd.Amount) as AmountSum", Rows("PurchaseCode", Data.Row("J1")));

            var dal = new Purchase();
            Assert.Null(dal.SearchToCheckIn(new List<string>(), 1, 7));
            Assert.Equal("J1", dal.SearchToCheckIn(new List<string> { "H1" }, 1, 7).First());
            dal.SearchToCheckIn(new List<string> { "H1", "H2" }, 2, 0);

            // Only the two calls that had houses reached the server.
            Assert.Equal(2, Server.Requests.Count);
            Assert.Contains("where Status=1 and HouseCode in ('H1') and SupplierId=7 group by", Server.Requests[0].Text);
            Assert.Contains("where Status=2 and HouseCode in ('H1','H2') group by", Server.Requests[1].Text);
        }

        [Fact]
        public void MultiInStoreCommitsAllLinesOrRollsBackOnARefusedLine()
        {
            Server.Procedure("ProcPurchaseMultiInStore", MultiInStoreParameters,
                call => new Answer { Outputs = { ["@rs"] = (string)call["@productCode"] == "P9" ? 0 : 1 } });
            var dal = new Purchase();
            var good = new List<PurchaseDetailInfo>
            {
                new PurchaseDetailInfo { PurchaseCode = "J1", ProductCode = "P1", LocationNo = "L1", Amount = 2, IsQuanlity = true },
                new PurchaseDetailInfo { PurchaseCode = "J1", ProductCode = "P2", LocationNo = "L2", Amount = 3, IsQuanlity = false }
            };

            // An empty list returns false and sends nothing, since the two requests captured next
            // both come from the good list.
            Assert.False(dal.MultiInStroe(new List<PurchaseDetailInfo>(), "H1", "丙"));
            Assert.True(dal.MultiInStroe(good, "H1", "丙"));
            var committed = Server.Requests.ToList();
            // The refused P9 line ends the loop. P1 and P9 are sent, P2 never is, and both sent
            // calls are rolled back.
            Assert.False(dal.MultiInStroe(new List<PurchaseDetailInfo> { good[0], new PurchaseDetailInfo { PurchaseCode = "J1", ProductCode = "P9" }, good[1] }, "H1", "丙"));

            Assert.Equal(2, committed.Count);
            // Amount and quality come from each PurchaseDetailInfo, while the house code comes
            // from the shared argument.
            Assert.Equal(new object[] { 2, 3 }, committed.Select(q => q["@amount"]));
            Assert.Equal("H1", committed[1]["@houseCode"]);
            Assert.Equal(false, committed[1]["@isQuality"]);
            Assert.All(committed, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
            var refused = Server.Requests.Skip(2).ToList();
            Assert.Equal(2, refused.Count);
            Assert.All(refused, q => Assert.Equal(TransactionOutcome.RolledBack, q.Outcome));
        }

        /// <summary>
        /// DBNull outputs become 0 and an empty string, and null or missing amounts become 0. Rows
        /// with null sums add nothing to the quality rate.
        /// </summary>
        [Fact]
        public void EmptyFiguresReadAsNothing()
        {
            Server.Procedure("ProcPurchaseCheckProduct", CheckProductParameters, new Answer { Outputs = { ["@Amount"] = DBNull.Value, ["@ArriveTime"] = DBNull.Value } });
            // IsBillCanBeAdjust stops at the first negative scalar. For J1 the first check answers
            // 1 and the second returns -2. For J2 the first returns -1 at once, so three exists
            // queries are sent in all.
            Server.Query("if not exists(select 0 from Purchase where PurchaseCode='J1' and status=2)", Answer.Scalar(1));
            Server.Query("if exists(select 0 from Contract_Purchase where PurchaseCode='J1' and flag=1)", Answer.Scalar(-2));
            Server.Query("if not exists(select 0 from Purchase where PurchaseCode='J2' and status=2)", Answer.Scalar(-1));
            Server.Query("SELECT SUM(isnull(Amount,0)) as Amount FROM dbo.PurchaseDetail WHERE PurchaseCode='J3'", Rows("Amount", Data.Row(new object[] { null })));
            Server.Query("SELECT isnull(Amount,0) as Amount FROM dbo.PurchaseDetail WHERE PurchaseCode='J3'", Rows("Amount"));
            // Three result tables; the middle one holds null sums.
            Server.Procedure("ProcQualityInspectionCheckRateQualityRateSumSelect", "", Answer.Rows(
                Data.Table("CheckNumberSum,QualitySum", Data.Row(40, 30)), Data.Table("CheckNumberSum,QualitySum", Data.Row(null, null)), Data.Table("CheckNumberSum,QualitySum", Data.Row(10, 10))));

            var dal = new Purchase();
            Assert.False(dal.CheckProduct("P1", out int amount, out string arriveTime));
            Assert.Equal(0, amount);
            Assert.Equal("", arriveTime);
            Assert.Equal(-2, dal.IsBillCanBeAdjust("J1"));
            Assert.Equal(-1, dal.IsBillCanBeAdjust("J2"));
            Assert.Equal(0, dal.GetPurchaseDetailAmount("J3"));
            Assert.Equal(0, dal.GetPurchaseDetailAmount("J3", "P1"));
            // The tables give (30 + 10) / (40 + 10) = 0.8, with the null row adding nothing, and
            // the method reports it as 80.
            Assert.Equal(80m, dal.GetQualitySumRate("C1"));
            Assert.Equal(3, Server.Requests.Count(q => q.Text.Contains("exists")));
        }
    }
}
