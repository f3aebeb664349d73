/*
 * Tests the purchase balance data class. Create inserts each detail as one Contract_Purchase row
 * inside a single transaction. Three readers return lines awaiting a notice by contract, by
 * supplier or by notice id. A failure on any insert must roll back every earlier insert of the
 * batch. The readers map OriginalPurchaseCode to RedBill along with ShouldPayTime; nulls become an
 * empty string and a default date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlServerStandIn;
using Selnotec.ERP.DAL.PO;
using Selnotec.ERP.Model.PO;
using Xunit;
using static Selnotec.ERP.DAL.Tests.PO.PurchasingKit;

namespace Selnotec.ERP.DAL.Tests.PO
{
    public class PurchaseBalanceTests : StandInTest
    {
        public PurchaseBalanceTests(StandInFixture fixture) : base(fixture) { }

        private static readonly DateTime Stored = new DateTime(2012, 9, 1);

        /// <summary>
        /// Two details for one contract. The first is full; the second has no tax data and a null
        /// Recorder, which must go out as DBNull.
        /// </summary>
        private static List<PurchaseBalanceDetailInfo> Details()
        {
            return new List<PurchaseBalanceDetailInfo>
            {
                new PurchaseBalanceDetailInfo { ContractCode = "C1", SupplierID = 7, BillId = "J1", InTaxRate = 0.17m, Tax = 17m, TotalSum = 117m, StoreTime = Stored, PayAfterDays = 30, ShouldPayTime = Stored.AddDays(30), Recorder = "z1" },
                new PurchaseBalanceDetailInfo { ContractCode = "C1", SupplierID = 7, BillId = "J2", StoreTime = Stored, ShouldPayTime = Stored, Recorder = null }
            };
        }

        [Fact]
        public void RecordsAndListsBalanceLines()
        {
            Server.Query("INSERT INTO Contract_Purchase(ContractCode,SupplierID,PurchaseCode,", Answer.Affected(1));
            Server.Query("from Contract_Purchase where Contractcode=@ContractCode and Flag=1 group by PurchaseCode",
                Rows("PurchaseCode,TotalSum,StoreTime,Tax", Data.Row("J1", 117m, Stored, 17m)));
            // The supplier reader is matched with the id quoted as '7' and status 2. Its second
            // row carries negative sums and null links to test the null mapping.
            Server.Query("where cp.SupplierID='7' and Flag=1 AND p.[Status] IN (2)", Rows("PurchaseCode,TotalSum,StoreTime,Tax,Contractcode,OriginalPurchaseCode,ShouldPayTime",
                Data.Row("J1", 117m, Stored, 17m, "C1", "J0", Stored.AddDays(30)), Data.Row("B1", -10m, Stored, -1.453m, "C1", null, null)));
            Server.Query("where _pi.PayInfoSerialNo = 5", Rows("PurchaseCode,TotalSum,StoreTime,Tax,Contractcode,OriginalPurchaseCode",
                Data.Row("J1", 117m, Stored, 17m, "C1", "J0")));

            var dal = new PurchaseBalance();
            dal.Create(Details());
            var toNotice = dal.GetToNotice("C1").Single();
            var bySupplier = dal.GetToNoticeBySupplier(7);
            var byNotice = dal.GetToNoticeByPayInfoId(5).Single();

            Assert.Equal("C1", toNotice.ContractCode);
            Assert.Equal("J1", toNotice.BillId);
            Assert.Equal(117m, toNotice.TotalSum);
            Assert.Equal(17m, toNotice.Tax);
            Assert.Equal("J0", bySupplier[0].RedBill);
            Assert.Equal(Stored.AddDays(30), bySupplier[0].ShouldPayTime);
            Assert.Equal("", bySupplier[1].RedBill);
            Assert.Equal(default(DateTime), bySupplier[1].ShouldPayTime);
            Assert.Equal("J0", byNotice.RedBill);
            // The first two requests are the inserts in list order, followed by the three reads.
            var inserts = Server.Requests.Take(2).ToList();
            Assert.Equal("J1", inserts[0]["@PurchaseCode"]);
            Assert.Equal(30, inserts[0]["@PayAfterDays"]);
            Assert.Equal(Stored.AddDays(30), inserts[0]["@ShouldPayTime"]);
            Assert.Equal(DBNull.Value, inserts[1]["@Recorder"]);
            Assert.All(inserts, q => Assert.Equal(TransactionOutcome.Committed, q.Outcome));
            // Both inserts share one transaction and commit together once the batch succeeds.
            Assert.Equal(inserts[0].TransactionId, inserts[1].TransactionId);
            Assert.Equal("C1", Server.Requests[2]["@ContractCode"]);
        }

        [Fact]
        public void AFailedLineRollsBackTheWholeBatch()
        {
            // The second line fails with SQL Server error 2627, a unique key violation, so the
            // first insert has already run when the batch aborts.
            Server.Query("INSERT INTO Contract_Purchase(ContractCode,SupplierID,PurchaseCode,",
                call => (string)call["@PurchaseCode"] == "J2" ? Answer.Fail(2627, "duplicate") : Answer.Affected(1));

            Assert.ThrowsAny<Exception>(() => new PurchaseBalance().Create(Details()));

            // Two requests show Create stopped at the failing line, and both are rolled back.
            Assert.Equal(2, Server.Requests.Count);
            Assert.All(Server.Requests, q => Assert.Equal(TransactionOutcome.RolledBack, q.Outcome));
        }
    }
}
