/*
 * Tests GiftCardInfomation, which maps a user's ProcGiftCardInfomation rows into GiftCardInfoModel
 * objects and returns money to a card. ReturnBack runs a guarded update that lowers UsedSum only
 * while it is at least the returned sum. It writes a ProcGiftCardIOInsert ledger row only when
 * that update changed a row. Inside an open unit of work, both statements share one transaction.
 */
using System;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.GiftCard;
using Selnotec.ERP.Model.GiftCard;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.GiftCard
{
    public class GiftCardInfomationTests : StandInTest
    {
        public GiftCardInfomationTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Registers both statements ReturnBack sends; updated sets how many rows the guarded
        /// update reports, so a test picks a successful return or a return that changes nothing.
        /// </summary>
        private void DeclareReturn(int updated)
        {
            Server.Query("update GiftCard set UsedSum=UsedSum-@ReturnSum,Status=2 where CardID=@CardID and UsedSum>=@ReturnSum", call => Answer.Affected(updated));
            Server.Procedure("ProcGiftCardIOInsert", "@CardID varchar(50), @UserID bigint, @FormCode bigint, @MoneySum decimal(18,2), @Direction int, @ByPeople varchar(50), @IP varchar(50), @Remark nvarchar(200)", call => Answer.Affected(1));
        }

        [Fact]
        public void ListsAUsersCardsAndReturnsMoneyOntoACardWithItsLedgerRow()
        {
            Server.Procedure("ProcGiftCardInfomation", "@UserID int", call => Answer.Rows(Data.Table("CardID,CardType,CardSum,UsedSum,EndTime,Status,Remarks,IsMulti,AllowExp,AllowSpe,AllowTrans,NeedSum",
                Data.Row("GB020001", "2", 50m, 20.5m, new DateTime(2026, 12, 31), "1", "生日", true, false, 1, false, 100m))));
            DeclareReturn(1);

            GiftCardInfomation dal = new GiftCardInfomation();
            // Column names differ from model names: CardSum becomes Denomination, UsedSum becomes
            // UsedMoney, NeedSum becomes MoneyLimit and EndTime becomes ValiditUntil.
            GiftCardInfoModel card = dal.GetGiftCardInfo(1001).Single();
            Assert.Equal(new object[] { "GB020001", "2", 50m, 20.5m, "1", "生日", 100m }, new object[] { card.Id, card.Type, card.Denomination, card.UsedMoney, card.Status, card.Remarks, card.MoneyLimit });
            // AllowSpe arrives as the integer 1 yet reads as true, so integer flag columns are
            // converted as well as bit ones.
            Assert.Equal(new[] { true, false, true, false }, new[] { card.IsMulti, card.AllowExp, card.AllowSpe, card.AllowTrans });
            Assert.Equal(new DateTime(2026, 12, 31), card.ValiditUntil);
            Assert.True(dal.ReturnBack("GB020001", 10.5m, "u01", "10.0.0.1", "退货"));

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(1001, requests[0]["@UserID"]);
            Assert.Equal(new object[] { "GB020001", 10.5m }, new[] { "@CardID", "@ReturnSum" }.Select(n => requests[1][n]));
            // The ledger row carries no user or form code, so both go as DBNull.Value, with
            // direction 1 and the operator, IP and remark passed through.
            Assert.Equal(new object[] { "GB020001", DBNull.Value, DBNull.Value, 10.5m, 1, "u01", "10.0.0.1", "退货" },
                new[] { "@CardID", "@UserID", "@FormCode", "@MoneySum", "@Direction", "@ByPeople", "@IP", "@Remark" }.Select(n => requests[2][n]));
        }

        [Fact]
        public void AReturnThatChangesNoCardWritesNoLedgerRow()
        {
            DeclareReturn(0);

            // The update changes no row, so ReturnBack returns false and stops before the ledger
            // insert; only one request is recorded.
            Assert.False(new GiftCardInfomation().ReturnBack("GB020001", 30m, "u01", "10.0.0.1", "退货"));
            Assert.Single(Server.Requests);
        }

        [Fact]
        public void InACallersUnitTheCardAndItsLedgerRowRollBackTogether()
        {
            DeclareReturn(1);

            // The unit is disposed without Complete, so both requests, made under one transaction
            // id, end rolled back.
            using (IUnitOfWork work = Data.UnitOfWork())
            {
                Assert.True(new GiftCardInfomation().ReturnBack("GB020001", 10m, "u01", "10.0.0.1", "退货"));
            }

            Assert.Equal(2, Server.Requests.Count);
            Assert.Single(Server.Requests.Select(r => r.TransactionId).Distinct());
            Assert.All(Server.Requests, r => Assert.Equal(TransactionOutcome.RolledBack, r.Outcome));
        }
    }
}
