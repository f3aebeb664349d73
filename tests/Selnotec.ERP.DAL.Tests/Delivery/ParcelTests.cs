/*
 * Runs the Parcel data-access class against the Server that StandInTest provides. Each test first
 * registers a procedure signature or an SQL text fragment with a canned Answer, then calls Parcel.
 * It then reads Server.Requests in call order to check parameter values, SQL text and transaction
 * outcomes. The bill tests check that a header and its lines share one transaction, which commits
 * together or rolls back as a whole when a line insert returns a false @Result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Delivery;
using Selnotec.Services.Delivery.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Delivery
{
    public class ParcelTests : StandInTest
    {
        /// <summary>
        /// Parameter list for ProcReturnAbnormityMakeBill, kept in a constant because the bill test
        /// registers the procedure both before and after Server.Clear.
        /// </summary>
        private const string MakeBill = "@BatchNo nvarchar(50), @ParcelNo nvarchar(50), @MakeBillBy nvarchar(50), @Phone nvarchar(50), @MobilePhone nvarchar(50), @ServiceRemark nvarchar(200), @IP nvarchar(50), @TransferFee decimal(18,2), @IsUnClear bit, @Result bit output";
        private const string DetailInsert = "@ParcelNo nvarchar(50), @ProductCode nvarchar(50), @ProductName nvarchar(100), @Size nvarchar(20), @Amount int, @UnitPrice decimal(18,2), @Unit nvarchar(10), @BatchNo nvarchar(50), @FromBill bit, @Result bit output";

        public ParcelTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Header for the bill tests whose values come back in the asserted parameter lists, for
        /// example B01 as the batch number sent with every line.
        /// </summary>
        private static ParcelDTO Parcel()
        {
            return new ParcelDTO { BatchNo = "B01", ParcelNo = "P01", MakeBillBy = "admin", UpdateBy = "admin", Phone = "010", MobilePhone = "139", ServiceRemark = "易碎", TransferFee = 12m, IsUnClear = true };
        }

        private static IList<ParcelDetailDTO> Lines()
        {
            return new List<ParcelDetailDTO>
            {
                new ParcelDetailDTO { ParcelNo = "P01", ProductId = "A100", ProductName = "衬衫", Size = "L", Amount = 2, UnitPrice = 99m, Unit = "件" },
                new ParcelDetailDTO { ParcelNo = "P01", ProductId = "A200", ProductName = "长裤", Size = "M", Amount = 1, UnitPrice = 199m, Unit = "条" }
            };
        }

        [Fact]
        public void ParcelsAreListedKeptAndTheirLinesRead()
        {
            // The @Result output is scripted to 0, and InsertParcel must return that value.
            Server.Procedure("ProcParcelListInsert", "@ParcelNo nvarchar(50), @HouseCode nvarchar(10), @DeliveryCompanyID int, @PaymentType int, @ByPeople nvarchar(50), @Status int, @Remark nvarchar(200), @CreateTime datetime, @Result int output", call => new Answer { Outputs = { ["@Result"] = 0 } });
            Server.Procedure("ProcParcelListDelete", "@ParcelNo nvarchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcParcelListUpdate", "@ParcelNo nvarchar(50), @DeliveryCompanyID int, @PaymentType int, @UpdateBy nvarchar(50), @Remark nvarchar(200)", call => Answer.Affected(1));
            Server.Procedure("ProcParcelListSelectByConditon1", "@Condition nvarchar(2000)", call => Data.One("ParcelListNo", "P01"));
            Server.Query("FROM [ParcelListDetail] WHERE ParcelListNo = @ParcelListNo", call => Answer.Rows(Data.Table("ProductCode,UnitPrice", Data.Row("A100", 99m))));
            Server.Query("UnitPrice SellPrice,'' Remark FROM ParcelListDetail", call => Answer.Rows(Data.Table("ProductCode,SellPrice", Data.Row("A100", 99m))));
            // Answers 1 only when the SQL text itself contains pl.housecode='BJ', so the BJ check
            // is true and the SH check false, which shows the house code is written into the text.
            Server.Query("select count(0) from ParcelList pl(nolock)", call => Answer.Scalar(call.Text.Contains("pl.housecode='BJ'") ? 1 : 0));
            Server.Query("UPDATE ParcelList SET RefundOrderId = @RefundOrderId", call => Answer.Affected(1));

            Parcel parcel = new Parcel();
            Assert.Equal(0, parcel.InsertParcel("P01", "BJ", 3, 1, "admin"));
            parcel.UpdateParcel("P01", 3, 2, "admin", "改");
            parcel.DeleteParcel("P01");
            Assert.Equal("P01", parcel.GetParcelList(" and Status=1").Tables[0].Rows[0][0]);
            Assert.Equal(99m, parcel.GetDetailByParcelNo("P01").Tables[0].Rows[0]["UnitPrice"]);
            Assert.Equal(99m, parcel.GetParcelDetailByNo("P01").Tables[0].Rows[0]["SellPrice"]);
            Assert.True(parcel.GetParcelExistByProductAndHouse(" A100 ", "BJ"));
            Assert.False(parcel.GetParcelExistByProductAndHouse("A100", "SH"));
            parcel.UpdateParcelRefundInfo("P01", true, " R900 ");
            parcel.UpdateParcelRefundInfo("P01", false, "null");

            // Call order: 0 insert, 1 update, 2 delete, 3 list, 4 and 5 the detail reads, 6 and 7
            // the BJ and SH checks, 8 and 9 the refund updates.
            Request[] requests = Server.Requests.ToArray();
            // Only five values are compared because Status, Remark, CreateTime and the @Result
            // output follow.
            Assert.Equal(new object[] { "P01", "BJ", 3, 1, "admin" }, requests[0].Parameters.Take(5).Select(p => p.Value));
            Assert.Equal(new object[] { "P01", 3, 2, "admin", "改" }, requests[1].Parameters.Select(p => p.Value));
            Assert.Equal("P01", requests[4]["@ParcelListNo"]);
            // The padded " A100 " arrives trimmed and inlined as a quoted literal.
            Assert.Contains("pd.productCode='A100'", requests[6].Text);
            // true is sent as 1, " R900 " is trimmed, and the parcel number comes last.
            Assert.Equal(new object[] { "R900", 1, "P01" }, requests[8].Parameters.Select(p => p.Value));
            // The string "null" becomes DBNull.Value and false becomes 0.
            Assert.Equal(new object[] { DBNull.Value, 0 }, requests[9].Parameters.Take(2).Select(p => p.Value));
        }

        [Fact]
        public void MakingABillWritesTheParcelAndItsLinesInOneTransactionAndRollsBackWhenAStepFails()
        {
            // The lambdas capture this variable, so a later change alters the answer of the next
            // line insert without registering the procedure again.
            bool lineAccepted = true;
            Server.Procedure("ProcReturnAbnormityMakeBill", MakeBill, call => new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcParcelDetailInsert", DetailInsert, call => new Answer { Outputs = { ["@Result"] = lineAccepted } });

            new Parcel().ParcelMakeBill(Parcel(), Lines(), "10.0.0.1");
            Request[] made = Server.Requests.ToArray();
            Assert.Equal(new object[] { "B01", "P01", "admin", "010", "139", "易碎", "10.0.0.1", 12m, true }, made[0].Parameters.Take(9).Select(p => p.Value));
            // Skip(1) passes over @ParcelNo, and the values end with the header's B01 and FromBill
            // true.
            Assert.Equal(new object[] { "A200", "长裤", "M", 1, 199m, "条", "B01", true }, made[2].Parameters.Skip(1).Take(8).Select(p => p.Value));
            Assert.All(made, r => Assert.Equal(TransactionOutcome.Committed, r.Outcome));
            // The header and both lines ran on one transaction.
            Assert.Single(made.Select(r => r.TransactionId).Distinct());

            Server.Clear();
            Server.Procedure("ProcReturnAbnormityMakeBill", MakeBill, call => new Answer { Outputs = { ["@Result"] = true } });
            Server.Procedure("ProcParcelDetailInsert", DetailInsert, call => new Answer { Outputs = { ["@Result"] = lineAccepted } });
            lineAccepted = false;
            Assert.Throws<DataException>(() => new Parcel().ParcelMakeBill(Parcel(), Lines(), "10.0.0.1"));
            // Only the header and the first line were sent, because the second line is never tried
            // once a line fails.
            Assert.Equal(2, Server.Requests.Count);
            Assert.All(Server.Requests, r => Assert.Equal(TransactionOutcome.RolledBack, r.Outcome));
        }

        [Fact]
        public void UpdatingABillRewritesItsLinesAndDeletingOneLogsItFirst()
        {
            bool lineAccepted = true;
            Server.Query("UPDATE ParcelList SET Phone = @Phone", call => Answer.Affected(1));
            Server.Procedure("ProcParcelDetailInsert", DetailInsert, call => new Answer { Outputs = { ["@Result"] = lineAccepted } });
            Server.Query("insert into ParcelTransferFeeLog", call => Answer.Affected(1));

            new Parcel().ParcelBillUpdate(Parcel(), Lines());
            new Parcel().ParcelBillDelete("P01", "admin", "10.0.0.1");

            Request[] requests = Server.Requests.ToArray();
            // Deleting the old lines and updating the header go as one command, with parameters
            // for phone, mobile, remark, updater, batch and parcel number.
            Assert.Contains("DELETE FROM ParcelListDetail WHERE ParcelListNo = @ParcelListNo", requests[0].Text);
            Assert.Equal(new object[] { "010", "139", "易碎", "admin", "B01", "P01" }, requests[0].Parameters.Select(p => p.Value));
            // Lines rewritten by the update path carry FromBill false.
            Assert.Equal(new object[] { "A100", false }, new[] { "@ProductCode", "@FromBill" }.Select(n => requests[1][n]));
            Assert.Equal(requests[0].TransactionId, requests[2].TransactionId);
            Assert.Equal(TransactionOutcome.Committed, requests[2].Outcome);
            Assert.Equal("ProcParcelDetailInsert", requests[1].Text);
            // ParcelBillDelete writes the ParcelTransferFeeLog entry before it clears the parcel's
            // phone, all in one command.
            Assert.StartsWith("insert into ParcelTransferFeeLog", requests[3].Text);
            Assert.Contains("UPDATE ParcelList SET Phone = NULL", requests[3].Text);
            Assert.Equal(new object[] { "admin", "10.0.0.1", "P01" }, requests[3].Parameters.Select(p => p.Value));

            lineAccepted = false;
            Assert.Throws<DataException>(() => new Parcel().ParcelBillUpdate(Parcel(), Lines()));
            // Skip(requests.Length) limits the check to the requests of the failed update.
            Assert.All(Server.Requests.Skip(requests.Length), r => Assert.Equal(TransactionOutcome.RolledBack, r.Outcome));
        }
    }
}
