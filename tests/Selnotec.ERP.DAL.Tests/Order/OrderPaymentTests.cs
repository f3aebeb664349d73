/*
 * Calls each OrderPayment method once against registered answers, then checks the values that were
 * sent. Procedures answer through output parameters or tables. Plain queries are matched by a
 * fragment of their text, so each fragment must be distinct enough to reach only the statement it
 * is meant for. Requests are read back by index in call order, so adding or moving a call shifts
 * the indices checked at the end.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class OrderPaymentTests : StandInTest
    {
        public OrderPaymentTests(StandInFixture fixture) : base(fixture) { }

        private const string Insert = "@FormCode bigint, @PaymentTypeID nvarchar(10), @PaymentBank nvarchar(50), @PaymentComment nvarchar(200), @PaymentSum decimal(18,2), @PaymentTime datetime, @CardNum nvarchar(50), @MoneyType nvarchar(10), @InputMan nvarchar(50), @ByPeople nvarchar(50), @diffsum decimal(18,2) output, @isSucc bit output";
        private const string BankPay = "@FormCode bigint, @ByPeople nvarchar(50), @rs int output, @Balance decimal(18,2) output, @PaidSum decimal(18,2) output";

        [Fact]
        public void PaymentsAreAddedPaidFromTheAccountAndSummed()
        {
            Server.Procedure("ProcOrderPaymentInsert2", Insert, call => Data.Outputs("@diffsum", 330.25m, "@isSucc", true));
            Server.Procedure("ProcBankPayOrder", BankPay, call => Data.Outputs("@rs", 1, "@Balance", 80m, "@PaidSum", 120m));
            Server.Procedure("ProcOrderPaymentSelectByFormCode", "@FormCode bigint", call => Data.One("PaymentSum", 100m));
            Server.Procedure("ProcOrderPaymentListValidByFormCode", "@FormCode bigint", call => OrderKit.Rows(1));
            Server.Procedure("ProcOrderPaymentForCard", "@FormCode bigint", call => OrderKit.Rows(2));
            foreach (string proc in new[] { "ProcOrderPaymentCardSum", "ProcOrderPaymentCardSumB", "ProcOrderPaymentCardSumC" })
            {
                // The sum is declared inside the loop, so each handler keeps its own value. Each
                // procedure answers the length of its own name: ProcOrderPaymentCardSum has 23
                // characters, and the B and C forms have 24. This is why IsUsedCardA expects 23
                // and IsUsedCardB and IsUsedCardC expect 24.
                decimal sum = proc.Length;
                Server.Procedure(proc, "@FormCode bigint, @Sum decimal(18,2) output", call => Data.Outputs("@Sum", sum));
            }
            // StatPaid's statement carries the form code in its text, so this fragment only
            // answers order 2012345.
            Server.Query("from orderpayment where formcode=2012345 and iscancel=0", call => Answer.Scalar(300m));
            Server.Query("dbo.IsCardPaid(paymenttypeid)=1", call => Answer.Scalar(50m));
            // IsUsedCardB2 gets its 20 from this query on payment type '08'.
            Server.Query("and paymentTypeID='08' and IsCancel=0", call => Answer.Scalar(20m));
            Server.Query("p.canreturn is null", call => Answer.Scalar(250m));
            Server.Query("Select PaymentTypeID,PaymentSum,CardNum from orderpayment", call => Data.One("CardNum", "C01"));
            Server.Query("select Formcode,PaymentTime,paymenttype from orderpayment op,payments p", call => OrderKit.Rows(2012345, 2012346));

            OrderPayment dal = new OrderPayment();
            DateTime time = new DateTime(2026, 12, 1, 10, 0, 0);
            decimal diff, balance, paid;
            // Add returns the @isSucc output and copies @diffsum into diff.
            Assert.True(dal.Add(2012345, "05", "工行", "网银", 100m, time, "", "RMB", "客服A", "张三", out diff));
            Assert.Equal(330.25m, diff);
            OrderPaymentInfo pay = new OrderPaymentInfo { Order = new OrderInfo { Id = 2012346 }, TypeId = "08", Paybank = "", Comment = "卡", PaySum = 30m, MoneyType = "RMB", ByPeople = "李四" };
            Assert.True(dal.Add(pay, out diff));
            Assert.Equal(330.25m, diff);
            // PayByUserAccount returns @rs and hands out @Balance and @PaidSum; the Ex form at
            // request index 3 fills the same outputs.
            Assert.Equal(1, dal.PayByUserAccount(2012345, "张三", out balance, out paid));
            Assert.Equal(new[] { 80m, 120m }, new[] { balance, paid });
            Assert.Equal(1, dal.PayByUserAccountEx(2012346, "李四", out balance, out paid));
            Assert.Equal(new[] { 80m, 120m }, new[] { balance, paid });
            // ListByFormCode returns an open SqlDataReader, which the using block closes.
            using (SqlDataReader reader = dal.ListByFormCode(2012345))
            {
                Assert.True(reader.Read());
                Assert.Equal(100m, reader["PaymentSum"]);
            }
            Assert.Equal(1L, dal.ListValidByFormCode(2012345).First());
            Assert.Equal(2L, dal.GetCardValidPay(2012345).First());
            Assert.Equal(300m, dal.StatPaid(2012345));
            Assert.Equal(50m, dal.IsUsedCard(2012345));
            Assert.Equal(23m, dal.IsUsedCardA(2012345));
            Assert.Equal(24m, dal.IsUsedCardB(2012345));
            Assert.Equal(20m, dal.IsUsedCardB2(2012345));
            Assert.Equal(24m, dal.IsUsedCardC(2012345));
            Assert.Equal(250m, dal.GetCanReturnPaid(2012345));
            Assert.Equal("C01", dal.GetCardAllPay(2012345).First());
            Assert.Equal(2, dal.GetPaymentByFormCodeString("'2012345', 2012346").Tables[0].Rows.Count);

            IReadOnlyList<Request> r = Server.Requests;
            // Only the first ten values are compared, which leaves out the two output parameters.
            Assert.Equal(new object[] { 2012345L, "05", "工行", "网银", 100m, time, "", "RMB", "客服A", "张三" }, new ArraySegment<object>(r[0].Values(), 0, 10));
            // The form code is taken from pay.Order.Id, CardNum (not set on pay) arrives as an
            // empty string, and @InputMan is filled from ByPeople. @PaymentTime is left out of the
            // check.
            Assert.Equal(new object[] { 2012346L, "08", "", "卡", 30m, "", "RMB", "李四", "李四" }, new[] { "@FormCode", "@PaymentTypeID", "@PaymentBank", "@PaymentComment", "@PaymentSum", "@CardNum", "@MoneyType", "@InputMan", "@ByPeople" }.Select(n => r[1][n]));
            Assert.Equal(new object[] { 2012346L, "李四" }, new[] { r[3]["@FormCode"], r[3]["@ByPeople"] });
            // The last request is GetPaymentByFormCodeString. The comma-separated list has its
            // quotes and spaces stripped and becomes one numbered parameter per code, and each
            // value is sent as a string, not a number.
            Assert.Contains("FormCode in (@FormCode0,@FormCode1)", r[r.Count - 1].Text);
            Assert.Equal(new object[] { "2012345", "2012346" }, r[r.Count - 1].Values());
        }
    }
}
