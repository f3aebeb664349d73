/*
 * Tests SupplierBill in several steps. Creating a bill takes its new id from a scalar insert, and
 * cancelling only moves state 0 to -1. A settlement cycle confirms, approves and resets the bills
 * of one pay-info serial number inside one unit of work. Queries map rows into SupplierBillInfo
 * objects. The second test checks that the state filter is added only when a state is supplied,
 * and that Cancel reports false when no row changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.Supplier;
using Selnotec.ERP.Model.Supplier;
using Selnotec.Domain.Repository;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.Supplier
{
    public class SupplierBillTests : StandInTest
    {
        public SupplierBillTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// Column order of the scripted bill rows; each value in Bills follows it by position.
        /// </summary>
        private const string BillColumns = "BillId,SupplierId,BillType,BillSum,Recorder,RecordTime,RelateBillId,Weight,State,BalanceContractCode,BalanceTime,payinfoserialno,BillType2,State2";

        private static readonly DateTime Recorded = new DateTime(2012, 3, 4);

        /// <summary>
        /// The first bill is fully settled. The second has null relation, balance time, contract
        /// and serial number, so the mapping of database nulls can be checked.
        /// </summary>
        private static Answer Bills()
        {
            return Answer.Rows(Data.Table(BillColumns,
                Data.Row(5, 7, (short)10, 12.5m, "z4", Recorded, "J1", 1.5m, 5, "C1", Recorded.AddDays(1), 9, "z5", "z2"),
                Data.Row(6, 7, (short)20, 3m, "z4", Recorded, null, 0m, 0, null, null, null, "z1", "z3")));
        }

        [Fact]
        public void CreatesSettlesAndQueriesBills()
        {
            // The insert answers with the new id as the decimal scalar 31m, which Create stores as
            // the int BillId on the passed object.
            Server.Query("INSERT INTO SupplierBill(SupplierId,BillType,BillSum,Recorder,RecordTime,RelateBillId,Weight,State)", Answer.Scalar(31m));
            // Cancel only updates a bill still in state 0, and one affected row makes it return
            // true.
            Server.Query("update SupplierBill set state=-1 where BillId=31 and state=0", Answer.Affected(1));
            Server.Query("State=5,PayInfoSerialNo='9' WHERE state = 0 and billid in (@BillId0,@BillId1)", Answer.Affected(2));
            Server.Query("State=10,BalanceTime=getdate() where PayInfoSerialNo = 9 and state = 5", Answer.Affected(2));
            Server.Query("State=0,PayInfoSerialNo=0,BalanceTime = NULL WHERE PayInfoSerialNo = 9 and state = 5", Answer.Affected(2));
            Server.Query("and SupplierId=7", Bills());
            Server.Query("and BalanceContractCode=@ContractCode", Bills());
            Server.Query("where ppi.PayInfoSerialNo = 9", Bills());
            Server.Query("Insert into PayInfoPrintSnap values(@PayInfoId, getdate()", Answer.Affected(1));
            Server.Query("select * from PayInfoPrintSnap where payInfoSerialNo = @PayInfoId", Rows("payInfoSerialNo", Data.Row("9")));
            Server.Query("Insert into PayInfoPrintSnapBySerialize(PayInfoCode, SerializeDataByBlob) values(@payInfoId,@image)", Answer.Affected(1));
            Server.Query("from PayInfoPrintSnapBySerialize pipsbs WHERE pipsbs.PayInfoCode = @PayInfoId", Rows("PayInfoCode", Data.Row("9")));

            var dal = new SupplierBill();
            var bill = new SupplierBillInfo { SupplierId = 7, BillType = 10, BillSum = 12.5m, Recorder = "z4", RelateBillId = "J1", Weight = 1.5m };
            dal.Create(bill);
            Assert.Equal(31, bill.BillId);
            Assert.True(dal.Cancel(31));
            // r[2] through r[5] share one transaction id, and the last of them is committed once
            // Complete is called.
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                // Each bill id becomes its own parameter, @BillId0 and @BillId1, in the IN list,
                // while the serial number 9 is written into the text.
                dal.SettleBalanceConfirm(new List<string> { "5", "6" }, 9);
                dal.SettleBalanceApprove(9);
                dal.SettleBalanceDefault(9);
                dal.InsertPayInfoPrintSnap("9", 1m, 2m, 3m, 4m, 5m);
                uow.Complete();
            }
            // A state of -1 adds no state filter, as the check on r[6] shows.
            var bills = dal.Query(7, Recorded, Recorded.AddDays(30), -1);
            Assert.Equal(2, bills.Count);
            Assert.Equal((short)10, bills[0].BillType);
            Assert.Equal(Recorded.AddDays(1), bills[0].BalanceTime);
            Assert.Equal(9, bills[0].PayInfoSerialNo);
            Assert.Equal("z2", bills[0].State2);
            // Database nulls map to defaults: a null BalanceTime stays null, a null serial number
            // becomes 0 and a null RelateBillId becomes an empty string.
            Assert.Null(bills[1].BalanceTime);
            Assert.Equal(0, bills[1].PayInfoSerialNo);
            Assert.Equal("", bills[1].RelateBillId);
            // An empty state string likewise leaves out the @State filter.
            Assert.Equal(2, dal.QueryByContract("C1", Recorded, Recorded.AddDays(30), "").Count);
            Assert.Equal("C1", dal.QueryUnBalancedByPayInfoId(9)[0].BalanceContractCode);
            Assert.Equal("9", dal.ExistPayInfoInSnap("9").First());
            dal.InsertPayInfoPrintSnapBySerialize("9", new byte[] { 1, 2, 3 });
            Assert.Equal("9", dal.ExistPayInfoInSnapBySerialize("9").First());

            var r = Server.Requests;
            Assert.Equal((short)10, r[0]["@BillType"]);
            Assert.Equal(1.5m, r[0]["@Weight"]);
            Assert.Equal("J1", r[0]["@RelateBillId"]);
            Assert.Equal("6", r[2]["@BillId1"]);
            Assert.All(r.Skip(2).Take(4), q => Assert.Equal(r[2].TransactionId, q.TransactionId));
            Assert.Equal(TransactionOutcome.Committed, r[5].Outcome);
            Assert.DoesNotContain("and state=", r[6].Text);
            Assert.DoesNotContain("and state = @State", r[7].Text);
            Assert.Equal("C1", r[7]["@ContractCode"]);
            var snap = r.Single(q => q.Text.StartsWith("Insert into PayInfoPrintSnap values"));
            // The fourth amount passed to InsertPayInfoPrintSnap is bound as @Leijikouzhibaojin.
            Assert.Equal(4m, snap["@Leijikouzhibaojin"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, r.Single(q => q.Text.Contains("SerializeDataByBlob"))["@image"]);
        }

        [Fact]
        public void QueriesFilterByStateOnlyWhenGiven()
        {
            Server.Query("and SupplierId=7", Bills());
            Server.Query("and BalanceContractCode=@ContractCode", Bills());
            Server.Query("update SupplierBill set state=-1", Answer.Affected(0));

            var dal = new SupplierBill();
            dal.Query(7, Recorded, Recorded, 5);
            dal.QueryByContract("C1", Recorded, Recorded, "5");

            // The integer state is written into the SQL text, while the contract query binds its
            // string state as @State.
            Assert.Contains("and SupplierId=7  and state=5 ORDER BY", Server.Requests[0].Text);
            Assert.Contains(" and state = @State ORDER BY", Server.Requests[1].Text);
            Assert.Equal("5", Server.Requests[1]["@State"]);
            // The cancel update is scripted to touch no rows, so Cancel returns false.
            Assert.False(dal.Cancel(31));
        }
    }
}
