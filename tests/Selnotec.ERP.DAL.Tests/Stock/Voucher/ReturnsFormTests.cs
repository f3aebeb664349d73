/*
 * Runs ReturnsForm against a scripted SQL Server. Tests register procedures by name and signature,
 * and queries by a text fragment, together with their answers. They then call ReturnsForm and
 * check the recorded requests' text, parameter values, transaction ids and outcomes. Voucher
 * builds one return whose remark, product name and detail remark contain apostrophes. This shows
 * which values are inlined with doubled quotes and which are sent as parameters.
 * DeclareStoreAndPayments scripts the store and payment procedures shared by several write paths.
 * Some calls are wrapped in Data.UnitOfWork, which separates methods that open their own
 * transaction from those that join an ambient unit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;
    using Selnotec.ERP.Model.Stock.Voucher;

    public class ReturnsFormTests : StandInTest
    {
        /// <summary>
        /// Parameter prefix shared by the procedures that are keyed by returns code.
        /// </summary>
        private const string Code = "@ReturnsCode varchar(20)";
        /// <summary>
        /// Signature of the mail procedure, used by the tests that check whether a failure is
        /// mailed.
        /// </summary>
        private const string Mail = "@MailID int, @MailFrom varchar(100), @MailFromName nvarchar(50), @MailTo varchar(500), @Subject nvarchar(200), @BodyText nvarchar(max), @CustomerType varchar(10), @TemplateID int, @TaskID int, @CreatePerson varchar(50), @Bcc varchar(500), @BccBodyText nvarchar(max)";

        public ReturnsFormTests(StandInFixture fixture) : base(fixture) { }

        /// <summary>
        /// Sets the type both as the enum and as its int value. Freight 10, TotalSum 99.5,
        /// ReturnMoney 89.5 and ExpressCompanyID 4 later appear inlined in the SQL text.
        /// </summary>
        private static ReturnInVoucher Voucher(ReturnInVoucher.ReturnInVoucherType type)
        {
            return new ReturnInVoucher
            {
                Code = "TH1", VoucherType = type, VoucherTypeValue = (int)type, NoticeCode = "TZ1", OrderCode = 3001, HouseCode = "SZ", Remark = "不合适'退", Inputer = "maker",
                Freight = 10m, TotalSum = 99.5m, ReturnMoney = 89.5m, ExpressCompanyID = 4, ReasonID = "03", ProductSum = 99.5m, ReturnPoits = 30, ParcelNo = "BG1", AcceptCode = "SL1", RelHouseCode = "SZ",
                DetailList = new List<ReturnInDetail>
                {
                    new ReturnInDetail { ProductCode = "P1", SuitCode = "T1", SuitRowNO = 2, ProductName = "O'Neil衬衫", Amount = 1, SellPrice = 99.5m, Size = "L", ReasonID = "03", Remark = "破'损", Discount = 0.9m, PresentPoint = 10, HouseCode = "SZ", ProductCodeCom = "P2", LineId = 7 },
                },
            };
        }

        /// <summary>
        /// ProcReturnMoneyEx2 answers Amount rows 30, 20.5 and null. The 50.5 returned by
        /// CreateReturnsForm and UpdateReturnsForm below is 30 + 20.5, with the null row adding
        /// nothing.
        /// </summary>
        private void DeclareStoreAndPayments()
        {
            Server.Procedure("ProcReturnsStore", "@ReturnsCode nvarchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcReturnsPaymentInsert", "@ReturnsCode nvarchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcReturnMoneyEx", "@ReturnsCode nvarchar(20)", c => Answer.Affected(1));
            Server.Procedure("ProcReturnMoneyEx2", "@ReturnsCode nvarchar(20), @IsReturnVirtualAccount bit", c => Answer.Rows(Data.Table("Amount", Data.Row(30m), Data.Row(20.5m), Data.Row((object)null))));
        }

        [Fact]
        public void MoneyAndLookupsComeBackFromTheirCommands()
        {
            // One single-row table is reused for several lookups, so each Assert.Single only shows
            // that the rows came through.
            DataTable one = Data.Table("ReturnsCode", Data.Row("TH1"));
            // The four money queries are told apart only by their WHERE fragments. The by-code and
            // by-form-code gift card lookups get different answers, 20 and 15.
            Server.Query("IsCancel=0 and IsRefund=1", c => Answer.Scalar(50m));
            Server.Query("IsRefund=0 and isnull(CardNum,'')<>'' and CardNum<>'0'", c => Answer.Scalar(20m));
            Server.Query("from orderPayment where Formcode=@formCode", c => Answer.Scalar(15m));
            Server.Query("IsCancel=0 and IsRefund=0", c => Answer.Scalar(5m));
            Server.Query("select * from View_ReturnsForm (nolock) where", c => Answer.Rows(one));
            Server.Query("select ISNULL(SUM(amount),0) from ReturnsDetail(nolock)", c => Answer.Scalar(7));
            Server.Query("count(distinct ProductCode) from ReturnsDetail(nolock)", c => Answer.Scalar(2));
            Server.Query("AND ReplacementType=2", c => Answer.Scalar(1));
            Server.Query("AND ReturnsType IN (0,1,3)", c => Answer.Scalar(1));
            Server.Query("WHERE rf.ReturnsType = 3 AND rf.Status = 0", c => Answer.Scalar(0));
            Server.Query("from OrderTask (nolock) ot", c => Answer.Rows(Data.Table("CategoryName,Problem", Data.Row("退货", "破损"))));
            Server.Query("SELECT rf.ParcelListNo FROM ReturnsForm rf", c => Answer.Scalar("BG1"));
            Server.Query("WHERE rf.AcceptCode=@AcceptCode AND rf.Status>=0", c => Answer.Scalar(0));
            Server.Query("update ReturnsDetail set ReasonId=", c => Answer.Affected(1));
            Server.Procedure("ProcReturnsFormSelectByFormCode", "@FormCode bigint", c => Answer.Rows(one));
            // The answer is given through the output parameter, not a result set.
            Server.Procedure("ProcOrderFormCheckReturnMoney", "@FormCode bigint, @CanReturnMoney decimal(18,2) output", c => Data.Outputs("@CanReturnMoney", 66.5m));
            Server.Procedure("ProcReturnsFormByCancel", "@FormCode bigint", c => Answer.Rows(one));
            Server.Procedure("ProcReturnsFormByChange", "@FormCode bigint", c => Answer.Rows(one));
            Server.Procedure("ProcReturnsFormCancel", Code + ", @Oper varchar(20), @Ip varchar(20), @Reason nvarchar(200), @Result int output", c => Data.Outputs("@Result", 0));
            Server.Procedure("ProcReturnsQueryByReturnsCode", Code + ", @Status int", c => Answer.Rows(one));
            Server.Procedure("ProcReturnsQueryByAll", "@Index int, @Condition nvarchar(2000)", c => Answer.Rows(one));

            var form = new ReturnsForm();
            // Each call sends exactly one request. The call order fixes the indices checked below:
            // r[0] to r[4] are the money calls, r[5] is Search, r[6] and r[7] are the counts, and
            // so on up to r[20] for UpdateReturnsReason.
            Assert.Equal(new[] { 50m, 20m, 15m, 5m, 66.5m }, new[] { form.GetRefundMoney("TH1"), form.GetGiftCardMoney("TH1"), form.GetGiftCardMoney(3001L), form.GetCanUseMoney("TH1"), form.GetCanReturnMoney(3001) });
            Assert.Single(form.Search("FormCode=3001").Tables[0].Rows);
            // GetProductCount takes an already quoted list, which is inlined into an IN clause
            // (r[6]).
            Assert.Equal(new[] { 7, 2 }, new[] { form.GetProductCount("'TH1','TH2'"), form.GetSKUCount("'TH1'") });
            Assert.Single(form.GetByFormCode(3001).Tables[0].Rows);
            Assert.Single(form.GetCancelByFormCode(3001).Tables[0].Rows);
            Assert.Single(form.GetChangeByFormCode(3001).Tables[0].Rows);
            // Cancel returns the @Result output value, scripted as 0.
            Assert.Equal(0, form.Cancel("TH1", "oper", "10.0.0.1", "重复"));
            Assert.Single(form.QueryByReturnsCode("TH1", 1).Tables[0].Rows);
            Assert.Single(form.QueryByCondition(2, "where 1=1").Tables[0].Rows);
            Assert.True(form.IsOnSiteReplacement("TH1"));
            Assert.False(form.IfReturnRecordRepeated(3001));
            // The product code is trimmed and its apostrophe doubled: "P'1 " becomes 'P''1' in
            // r[16].
            Assert.False(form.GetRerutnExistByProductAndHouse("P'1 ", "SZ"));
            Assert.Equal("破损", form.GetOrderTask(3001).Tables[0].Rows[0]["Problem"]);
            Assert.Equal("BG1", form.GetParcelNoByReturnsCode("TH1"));
            Assert.False(form.IsAcceptMade("SL1"));
            form.UpdateReturnsReason(Voucher(ReturnInVoucher.ReturnInVoucherType.TypeExchange));

            Request[] r = Server.Requests.ToArray();
            Assert.Equal("TH1", r[0]["@ReturnsCode"]);
            // The by-form-code gift card lookup sends a long, while IfReturnRecordRepeated in
            // r[15] sends the same code as the string "3001".
            Assert.Equal(3001L, r[2]["@formCode"]);
            Assert.Equal(3001L, r[4]["@FormCode"]);
            Assert.EndsWith("where FormCode=3001 order by CreateTime", r[5].Text);
            Assert.EndsWith("where ReturnsCode in ('TH1','TH2')", r[6].Text);
            Assert.Equal(new object[] { "TH1", "oper", "10.0.0.1", "重复" }, r[11].Parameters.Take(4).Select(p => p.Value));
            Assert.Equal(new object[] { "TH1", 1 }, r[12].Parameters.Select(p => p.Value));
            Assert.Equal("3001", r[15]["@FormCode"]);
            Assert.EndsWith("rf.housecode='SZ' and rd.productCode='P''1'", r[16].Text);
            Assert.EndsWith("where ot.formcode = 3001", r[17].Text);
            Assert.Equal("SL1", r[19]["@AcceptCode"]);
            // One update per detail line, keyed by returns code, product, suit and suit row.
            Assert.Contains("update ReturnsDetail set ReasonId='03' where ReturnsCode='TH1' and ProductCode='P1' and SuitCode='T1' and SuitRowNo=2;", r[20].Text);
        }

        [Fact]
        public void ViewAndTheAnalyzeQueueReadTheReturnsTheyName()
        {
            Server.Query("FROM ReturnsForm r left join Employee e on r.Maker=e.EmployeeNo", c => Answer.Rows(Data.Table("ReturnsCode,ReturnsType,FormCode,ReturnPoints,ReplacementType,AcceptCode", Data.Row("TH1", 3, 3001L, 30, (short)0, "0"))));
            // The analysis procedure answers two outputs: the result flag and the acceptance code
            // that AcceptAnalyzeException hands back through its out parameter.
            Server.Procedure("ProcAcceptAnalyzeException", "@ReturnsCode nvarchar(20), @Result int output, @AcceptCode varchar(20) output", c => new Answer { Outputs = { ["@Result"] = 1, ["@AcceptCode"] = "SL9" } });
            // The column name is lowercase, so the reader of this result must match names without
            // regard to case.
            Server.Query("AND IsAccepAnalyze=0", c => Answer.Rows(Data.Table("returnscode", Data.Row("TH1"), Data.Row("TH2"))));
            Server.Query("UPDATE ReturnsForm SET IsAccepAnalyze=@Status", c => Answer.Affected(1));
            Server.Query("AND T1.ReturnsType=2", c => Answer.Rows(Data.Table("Returnscode,newformcode", Data.Row("TH1", 5001L))));
            Server.Query("FROM dbo.ReturnsFormEx", c => Answer.Rows(Data.Table("Returnscode,formcode", Data.Row("TH2", 3002L))));
            Server.Procedure("ProcMailSendInsert2", Mail, c => Answer.Affected(1));

            var form = new ReturnsForm();
            // View returns an open reader, which the using block disposes.
            using (IDataReader reader = form.View("TH1"))
            {
                Assert.True(reader.Read());
                Assert.Equal(30, reader["ReturnPoints"]);
            }
            string acceptId;
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                Assert.True(form.AcceptAnalyzeException("TH1", out acceptId));
                uow.Complete();
            }
            Assert.Equal("SL9", acceptId);
            // With ReturnsType 3 and ReplacementType 0 in the form row, this gives false after one
            // read (r[2]) and sends no mail, which keeps the total at seven requests.
            Assert.False(form.AcceptAnalyzeExceptionUpdateUserPoints("TH1"));
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                Assert.Equal(new[] { "TH1", "TH2" }, form.GetAnalyzeExceptionReturnsCode());
                form.UpdateAnalyzeExceptionStatus("TH1", 1);
                // The two queue readers return pairs of returns code and form code, shown here as
                // first:second.
                Assert.Equal(new[] { "TH1:5001" }, form.GetReturnOnSiteRejectReturnsCode().Select(p => p.first + ":" + p.second));
                Assert.Equal(new[] { "TH2:3002" }, form.GetReturnReceiptNormalReturnsCode().Select(p => p.first + ":" + p.second));
                uow.Complete();
            }

            Request[] r = Server.Requests.ToArray();
            Assert.Contains("r.ReturnPoints,r.ReplacementType,r.AcceptCode", r[0].Text);
            Assert.Equal("TH1", r[1]["@ReturnsCode"]);
            Assert.EndsWith("where   ReturnsCode=@ReturnsCode", r[2].Text);
            Assert.Equal(7, r.Length);
            Assert.DoesNotContain(r, x => x.Text == "ProcMailSendInsert2");
            Assert.Equal(new object[] { "TH1", 1 }, new[] { r[4]["@ReturnsCode"], r[4]["@Status"] });
            // The last four requests ran inside the completed unit, so all of them commit.
            Assert.All(r.Skip(3), x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }

        [Fact]
        public void AnOnSiteExchangeGivesTheReturnedPointsToTheApplicationsUser()
        {
            // ReturnsType 2 with ReplacementType 2 is the on-site case that leads to a points
            // refund of ReturnPoints 30.
            Server.Query("FROM ReturnsForm r left join Employee e on r.Maker=e.EmployeeNo", c => Answer.Rows(Data.Table("ReturnsType,FormCode,ReturnPoints,ReplacementType,AcceptCode", Data.Row(2, 3001L, 30, (short)2, "SL1"))));
            // Supplies UserID 88 and NewFormCode 5001 for the points call; every other column is
            // null except Status.
            Server.Query("select * from Acceptform(nolock) where AcceptCode=@AcceptCode", c => Answer.Rows(Data.Table(
                "AcceptCode,AcceptType,FormCode,ReturnType,NewFormCode,UserID,Province,City,Area,Address,Addressee,ReceiveTime,Phone,MobilePhone,Postalcode,HouseCode,TransferID,PaymentTypeID,Remarks,IsPayByCarriage,IsManualHandling,PromotionDeductions,FreightDeductions,ExpressCompanyId,CalcPriceType,BalancePay,SnapshotId,Status,ReturnSum,ExchangeSum,ReturnCash,ReturnPoints,ExchangePoints,CashOnDeliveryType",
                Data.Row("SL1", (byte)2, 3001L, (byte)2, 5001L, 88, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, (short)90, null, null, null, null, null, null))));
            // An empty detail table, with only the column header.
            Server.Procedure("ProcAcceptDetailSelect", "@AcceptCode varchar(20), @Direction varchar(1)", c => Answer.Rows(Data.Table("LineId")));
            Server.Procedure("ProcBankSetPoints4", "@UserID int, @points int, @RelateCode varchar(20), @InputMan nvarchar(20), @ByPeople nvarchar(20), @Remark nvarchar(100), @IP varchar(20), @iotype int, @consume decimal(18,2), @pointRate decimal(18,2), @IsChangeTime bit, @SourceId smallint, @rs int output", c => Data.Outputs("@rs", 1));

            Assert.True(new ReturnsForm().AcceptAnalyzeExceptionUpdateUserPoints("TH1"));

            Request points = Server.Requests.Last();
            Assert.Equal("ProcBankSetPoints4", points.Text);
            // The user comes from Acceptform (88), the points from the return (30), and the
            // related code is the new form code as the string "5001".
            Assert.Equal(new object[] { 88, 30, "5001", "系统", "", "订单拒收，积分返还" }, points.Parameters.Take(6).Select(p => p.Value));
            // The Acceptform lookup uses the AcceptCode read from the return row.
            Assert.Equal("SL1", Server.Requests[1]["@AcceptCode"]);
        }

        [Fact]
        public void AFailureWhileUpdatingPointsIsMailedAndGivesFalse()
        {
            // Only the mail procedure is scripted, so the first read fails. The method then mails
            // the error and returns false.
            Server.Procedure("ProcMailSendInsert2", Mail, c => Answer.Affected(1));

            Assert.False(new ReturnsForm().AcceptAnalyzeExceptionUpdateUserPoints("TH1"));

            Request mail = Server.Requests.Last();
            Assert.Equal("ProcMailSendInsert2", mail.Text);
            // Indexes follow the Mail signature: 3 is the recipient, 4 the subject and 5 the body,
            // which names the returns code.
            Assert.Equal("bugs@selnotec.example", mail.Parameters[3].Value);
            Assert.Equal("发生异常", mail.Parameters[4].Value);
            Assert.Contains("退货单号：TH1", (string)mail.Parameters[5].Value);
        }

        [Fact]
        public void UpdateCancelsOpenRefundsInsideOneCommittedUnit()
        {
            // The lambda reads changed each time it is called, so setting it later changes the
            // answer of an already declared procedure.
            int changed = 1;
            Server.Procedure("ProcUpdateReturnsFormReturnsType", Code + ", @TransferPrice decimal(18,2)", c => Answer.Scalar(changed));
            Server.Query("select count(0) from ReturnsPayment where ReturnsCode=@ReturnsCode and IsCancel=0", c => Answer.Scalar(2));
            Server.Query("update ReturnsPayment set IsCancel=1", c => Answer.Affected(2));
            DeclareStoreAndPayments();

            var form = new ReturnsForm();
            Assert.True(form.Update(Voucher(ReturnInVoucher.ReturnInVoucherType.TypeExchange)));
            Request[] r = Server.Requests.ToArray();
            // Update sends three requests in one transaction: the type procedure, the open-refund
            // count and the cancel of those refunds. All three commit.
            Assert.Equal(3, r.Length);
            // TransferPrice is taken from the voucher's Freight of 10.
            Assert.Equal(new object[] { "TH1", 10m }, r[0].Parameters.Select(p => p.Value));
            Assert.All(r, x => Assert.Equal(r[0].TransactionId, x.TransactionId));
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));

            Server.Clear();
            // The answers are declared again after Clear.
            DeclareStoreAndPayments();
            Server.Procedure("ProcUpdateReturnsFormReturnsType", Code + ", @TransferPrice decimal(18,2)", c => Answer.Scalar(changed));
            changed = 0;
            // With 0 rows changed, Update stops after the type procedure, and UpdateReturnsForm
            // returns 0 without calling ProcReturnMoneyEx2.
            Assert.False(form.Update(Voucher(ReturnInVoucher.ReturnInVoucherType.TypeExchange)));
            Assert.Equal(0m, form.UpdateReturnsForm(Voucher(ReturnInVoucher.ReturnInVoucherType.TypeExchange)));
            changed = 1;
            // With a row changed, UpdateReturnsForm returns the 50.5 sum from ProcReturnMoneyEx2,
            // which receives false for @IsReturnVirtualAccount.
            Assert.Equal(50.5m, form.UpdateReturnsForm(Voucher(ReturnInVoucher.ReturnInVoucherType.TypeExchange)));
            Assert.Equal(new[] { "ProcUpdateReturnsFormReturnsType", "ProcUpdateReturnsFormReturnsType", "ProcUpdateReturnsFormReturnsType", "ProcReturnMoneyEx2" }, Server.Requests.Select(x => x.Text));
            Assert.Equal(false, Server.Requests[3]["@IsReturnVirtualAccount"]);
        }

        [Fact]
        public void CreateReturnsFormStoresARejectionAndGivesTheRefundableMoney()
        {
            Server.Query("INSERT INTO ReturnsForm(", c => Answer.Affected(1));
            DeclareStoreAndPayments();

            var form = new ReturnsForm();
            // Two creates: r[0] to r[3] belong to the rejection, and r[4] starts the exchange.
            Assert.Equal(50.5m, form.CreateReturnsForm(Voucher(ReturnInVoucher.ReturnInVoucherType.TypeReject)));
            Assert.Equal(50.5m, form.CreateReturnsForm(Voucher(ReturnInVoucher.ReturnInVoucherType.TypeExchange)));

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new[] { "ProcReturnsStore", "ProcReturnsPaymentInsert", "ProcReturnMoneyEx2" }, r.Skip(1).Take(3).Select(x => x.Text));
            // Most voucher values are inlined, but the remark and maker go in as numbered
            // parameters @Remark0 and @Maker1.
            Assert.Contains("VALUES('TH1',2,'TZ1',3001,'SZ',@Remark0,@Maker1,'10',99.5,89.5,4,'03',1,99.5,0,0,0,getdate())", r[0].Text);
            Assert.Equal(new object[] { "不合适'退", "maker" }, r[0].Parameters.Select(p => p.Value));
            Assert.Contains("select 'TH1',ProductCode", r[0].Text);
            Assert.Contains("update orderForm set Status=-6,updatetime=getdate() where FormCode=3001", r[0].Text);
            Assert.Contains("update OnSitePayment set iscancel=1 where FormCode=3001", r[0].Text);
            Assert.Equal("TH1", r[1]["@ReturnsCode"]);
            Assert.DoesNotContain("Status=-6", r[4].Text);
        }

        [Fact]
        public void CreateWritesTheExchangeInOneTransactionAndRollsItBackOnFailure()
        {
            Server.Query("INSERT INTO ReturnsForm(", c => Answer.Affected(1));
            Server.Procedure("ProcBankSetPointsByFormCode", "@formCode bigint, @points int, @InputMan varchar(20), @ByPeople varchar(20), @Remark nvarchar(100), @rs bigint output", c => Data.Outputs("@rs", 1L));
            DeclareStoreAndPayments();

            // The exchange calls ProcReturnMoneyEx, not Ex2, and then books the returned points by
            // form code.
            new ReturnsForm().Create(Voucher(ReturnInVoucher.ReturnInVoucherType.TypeExchange));

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new[] { "ProcReturnsStore", "ProcReturnsPaymentInsert", "ProcReturnMoneyEx", "ProcBankSetPointsByFormCode" }, r.Skip(1).Select(x => x.Text));
            Assert.Contains("update OrderForm set AfterSales=2,updatetime=getdate() where AfterSales=0 and FormCode=3001", r[0].Text);
            // Parameter numbering continues across the whole batch, so the detail's size and
            // remark become @Size2 and @Remark3 after @Remark0 and @Maker1. The product name is
            // inlined as 'O''Neil…'.
            Assert.Contains("VALUES('TH1','P1','T1',2,'O''Neil衬衫',1,99.5,@Size2,'03',@Remark3,0.9,0,10)", r[0].Text);
            Assert.Equal(new object[] { "不合适'退", "maker", "L", "破'损" }, r[0].Parameters.Select(p => p.Value));
            Assert.Contains("update Notice set [status]=23,InTime=getdate() where NoticeCode='TZ1'", r[0].Text);
            // Points are booked against order 3001 using the voucher's ReturnPoits value of 30.
            Assert.Equal(new object[] { 3001L, 30 }, r[4].Parameters.Take(2).Select(p => p.Value));
            // A non-zero id shows that the batch ran inside a transaction, and the following
            // assertion shows that every later call shared it.
            Assert.NotEqual(0, r[0].TransactionId);
            Assert.All(r, x => Assert.Equal(r[0].TransactionId, x.TransactionId));
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));

            Server.Clear();
            Server.Query("INSERT INTO ReturnsForm(", c => Answer.Affected(1));
            DeclareStoreAndPayments();
            Server.Procedure("ProcReturnsPaymentInsert", "@ReturnsCode nvarchar(20)", c => Answer.Fail(50000, "no payment"));
            // The rejection's payment insert fails with error 50000, the SqlException propagates,
            // and every request already sent is rolled back.
            Assert.Throws<SqlException>(() => new ReturnsForm().Create(Voucher(ReturnInVoucher.ReturnInVoucherType.TypeReject)));
            Assert.Contains("UPDATE ReturnsForm SET PromotionDeductions", Server.Requests[0].Text);
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));
        }

        [Fact]
        public void EditReturnRunsEachKindOfEditInItsOwnTransaction()
        {
            Server.Query("INSERT INTO ReturnsForm(", c => Answer.Affected(1));
            Server.Query("update ReturnsForm set", c => Answer.Affected(1));

            var form = new ReturnsForm();
            ReturnInVoucher voucher = Voucher(ReturnInVoucher.ReturnInVoucherType.TypeExchange);
            // Modes 1, 2 and 3 and the two longer overloads each produce one batch in a
            // transaction of its own, giving five distinct ids.
            form.EditReturn(1, voucher, "PC1", "oper");
            form.EditReturn(2, voucher, "PC1", "oper");
            form.EditReturn(3, voucher, "PC1", "oper");
            form.EditReturn(3, voucher, "PC1", "oper", "10.0.0.1");
            form.EditReturn(1, voucher, "PC1", "oper", "BG1", 12.5m, true, "10.0.0.1");

            Request[] r = Server.Requests.ToArray();
            // Mode 1 inserts the form, its batch-detail row, its history and its detail lines in
            // one batch; parameters are numbered from @Remark0 to @Remark7.
            Assert.Contains("VALUES('TH1',1,3001,'SZ',@Remark0,@Maker1,'10','99.5',89.5,4,0,'99.5',0,0,0,0,'TZ1',30,'BG1','SL1','SZ')", r[0].Text);
            Assert.Contains("INSERT INTO ReturnBatchDetail(BatchNo,ReturnsCode,CreatMan,UpdateMan,Status) VALUES('PC1','TH1',@CreatMan2,@UpdateMan3,1)", r[0].Text);
            Assert.Contains("INSERT INTO ReturnsDetailHistory(", r[0].Text);
            Assert.Contains("VALUES('TH1','P1','T1',2,'O''Neil衬衫',1,99.5,@Size6,'03',@Remark7,0.9,0,'SZ','','P2','',0,0,0,0,7)", r[0].Text);
            Assert.Equal(new object[] { "不合适'退", "maker", "oper", "oper", "L", "破'损" }, r[0].Parameters.Take(6).Select(p => p.Value));
            Assert.Contains("VALUES('TH1','P1','T1',2,'O''Neil衬衫',1,99.5,@Size0,'03',@Remark1,0.9,0,'SZ','','P2','',0,0,0,0,7)", r[1].Text);
            // Mode 2 deletes and reinserts the detail lines and recomputes ProductSum and
            // CanReturnMoney (99.5) only while Status is 0.
            Assert.Contains("update ReturnsForm set CiXiu = 0, ProductSum = 99.5, PackageSum = 0, ZhiBan = 0,CanReturnMoney=99.5 where Status = 0 and  ReturnsCode = 'TH1'", r[1].Text);
            Assert.Contains("delete ReturnsDetail where ReturnsCode = 'TH1'", r[1].Text);
            Assert.Contains("update ReturnBatchDetail set UpdateMan = 'oper', UpdateTime = getdate() , Status = 0 where ReturnsCode = 'TH1'", r[2].Text);
            Assert.Contains("UPDATE ReturnNotSelnotecProduct SET Status = -1,UpdateBy = 'oper',UpdateTime = getdate() WHERE ReturnsCode = @ReturnsCode", r[3].Text);
            Assert.Equal("TH1", r[3]["@ReturnsCode"]);
            // The full overload writes the parcel's transfer fee of 12.5 and maps true to
            // isUnClear=1.
            Assert.Contains("update ParcelList set transferFee=12.5,isUnClear=1 where ParcelListNo = 'BG1'", r[4].Text);
            Assert.Equal(5, r.Select(x => x.TransactionId).Distinct().Count());
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));

            Server.Clear();
            Server.Query("update ReturnsForm set", c => Answer.Fail(1205, "deadlock"));
            // A deadlock (1205) in the single mode-3 batch throws and rolls that batch back.
            Assert.Throws<SqlException>(() => form.EditReturn(3, voucher, "PC1", "oper"));
            Assert.Equal(TransactionOutcome.RolledBack, Server.Requests.Single().Outcome);
        }

        [Fact]
        public void StoringABatchUpdatesStockOnlyAfterItsStatusIsAccepted()
        {
            // The declare lambda and the captured accepted flag let the same answers be registered
            // again after Clear with a different @rs.
            bool accepted = true;
            Action declare = () =>
            {
                Server.Procedure("ProcReturnsBatchStoreStatus", "@BatchNo varchar(20), @Oper varchar(20), @rs bit output", c => Data.Outputs("@rs", accepted));
                Server.Procedure("ProcReturnsBatchStoreStatusAbnormal", "@BatchNo varchar(20), @Oper varchar(20), @rs bit output", c => Data.Outputs("@rs", accepted));
                Server.Procedure("ProcReturnsBatchStore", "@Type int, @BatchNo varchar(20), @Housecode varchar(20), @ProductCode nvarchar(20), @Amount int", c => Answer.Affected(1));
            };
            declare();
            // P2 has Amount 0, and only P1 reaches ProcReturnsBatchStore, so zero-quantity lines
            // are not stored.
            var head = new ReturnBatchHead { BatchNo = "PC1", BatchType = 0, HouseCode = "SZ", ListInHouse = new List<ReturnBatchInHouse> { new ReturnBatchInHouse { ProductCode = "P1", Amount = 3 }, new ReturnBatchInHouse { ProductCode = "P2", Amount = 0 } } };

            var form = new ReturnsForm();
            // EditReturnIn opens its own transaction, while EditReturnInByUnit joins the ambient
            // unit. Each status and store pair shares one transaction id.
            Assert.True(form.EditReturnIn(head, "oper"));
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                Assert.True(form.EditReturnInByUnit(head, "oper"));
                uow.Complete();
            }

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new[] { "ProcReturnsBatchStoreStatus", "ProcReturnsBatchStore", "ProcReturnsBatchStoreStatus", "ProcReturnsBatchStore" }, r.Select(x => x.Text));
            Assert.Equal(new object[] { "PC1", "oper" }, r[0].Parameters.Take(2).Select(p => p.Value));
            // Batch type 0 uses the normal status procedure and sends @Type 1 with house, product
            // and amount.
            Assert.Equal(new object[] { 1, "PC1", "SZ", "P1", 3 }, r[1].Parameters.Select(p => p.Value));
            Assert.Equal(r[0].TransactionId, r[1].TransactionId);
            Assert.Equal(r[2].TransactionId, r[3].TransactionId);
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));

            Server.Clear();
            declare();
            accepted = false;
            // Batch type 1 switches to the abnormal status procedure. With @rs false, neither call
            // stores stock and both return false; EditReturnIn's transaction rolls back.
            head.BatchType = 1;
            Assert.False(form.EditReturnIn(head, "oper"));
            Assert.False(form.EditReturnInByUnit(head, "oper"));
            Assert.Equal(new[] { "ProcReturnsBatchStoreStatusAbnormal", "ProcReturnsBatchStoreStatusAbnormal" }, Server.Requests.Select(x => x.Text));
            Assert.Equal(TransactionOutcome.RolledBack, Server.Requests[0].Outcome);
        }

        [Fact]
        public void MatchingAParcelKeepsTheReturnOnlyWhenTheBatchAcceptsIt()
        {
            bool accepted = true;
            Server.Query("INSERT INTO ReturnsForm(", c => Answer.Affected(1));
            Server.Procedure("ProcReturnsFormStoreStatus", "@BatchNo varchar(20), " + Code + ", @Operator varchar(20), @rs bit output", c => Data.Outputs("@rs", accepted));
            Server.Procedure("ProcReturnsFormStoreStatusEx", "@BatchNo varchar(20), " + Code + ", @Operator varchar(20), @redeployOper varchar(20), @rs bit output", c => Data.Outputs("@rs", accepted));

            var form = new ReturnsForm();
            ReturnInVoucher voucher = Voucher(ReturnInVoucher.ReturnInVoucherType.TypeExchange);
            // Each match inserts the return and then asks the status procedure; the insert is kept
            // only when @rs is true.
            Assert.True(form.ParcelDetailMatchingOrder(voucher, "张三E1", "10.0.0.1", "PC1"));
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                // The variant without its own unit uses the Ex procedure, which also receives the
                // redeploy operator E1.
                Assert.True(form.ParcelDetailMatchingOrderWithoutUnit(voucher, "张三E1", "E1", "10.0.0.1", "PC1"));
                uow.Complete();
            }
            accepted = false;
            Assert.False(form.ParcelDetailMatchingOrder(voucher, "张三E1", "10.0.0.1", "PC1"));

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "PC1", "TH1", "张三E1" }, r[1].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(new object[] { "PC1", "TH1", "张三E1", "E1" }, r[3].Parameters.Take(4).Select(p => p.Value));
            // Requests come in pairs (insert, status) that share a transaction id; the third pair
            // rolls back when accepted is false.
            Assert.Equal(new[] { r[0].TransactionId, r[2].TransactionId, r[4].TransactionId }, new[] { r[1].TransactionId, r[3].TransactionId, r[5].TransactionId });
            Assert.Equal(new[] { TransactionOutcome.Committed, TransactionOutcome.Committed, TransactionOutcome.RolledBack }, new[] { r[1].Outcome, r[3].Outcome, r[5].Outcome });
        }

        [Fact]
        public void CreateReplaceMentWritesTheExchangeAndPaysTheNewOrderInOneUnit()
        {
            // Resolves the original order 3001 from the notice code before checking how much money
            // can be returned.
            Server.Query("select FormCode from Notice where NoticeCode=@NoticeCode", c => Answer.Scalar(3001L));
            Server.Procedure("ProcOrderFormCheckReturnMoney", "@FormCode bigint, @CanReturnMoney decimal(18,2) output", c => Data.Outputs("@CanReturnMoney", 88m));
            Server.Query("INSERT INTO ReturnsForm(", c => Answer.Affected(1));
            Server.Query("select top 1 FormCode,Price+TransferPrice as PaidAmount from OrderForm", c => Answer.Rows(Data.Table("FormCode,PaidAmount", Data.Row(5001L, 120m))));
            Server.Procedure("ProcOrderFormPayChangeEx1", "@formCode bigint, @m decimal(18,2), @IsReturnVirtualAccount bit, @diff decimal(18,2) output", c => Data.Outputs("@diff", 0m));
            Server.Query("update OnSitePayment set IsCancel=@IsCancel where FormCode=@FormCode", c => Answer.Affected(1));
            Server.Procedure("ProcInventoryException", Code, c => Answer.Affected(1));
            DeclareStoreAndPayments();

            ReturnInVoucher voucher = Voucher(ReturnInVoucher.ReturnInVoucherType.TypeExchange);
            // IsException = 1 adds the ProcInventoryException call at the end.
            voucher.IsException = 1;
            new ReturnsForm().CreateReplaceMent(voucher, 5001);

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new[] { "ProcOrderFormCheckReturnMoney", "ProcReturnsStore", "ProcReturnsPaymentInsert", "ProcOrderFormPayChangeEx1", "ProcInventoryException" }, r.Where(x => x.IsProcedure).Select(x => x.Text));
            // The checked return money of 88 is inlined as 88.00 in place of the voucher's total.
            Assert.Contains("'TH1',1,'TZ1',3001,'SZ',@Remark0,@Maker1,'10',88.00,89.5,4,'03',1,99.5,0,0,0,getdate(),2,1)", r[2].Text);
            Assert.Equal(new object[] { "不合适'退", "maker", "L", "破'损" }, r[2].Parameters.Select(p => p.Value));
            Assert.Contains("update OrderForm set returnscode='TH1',updatetime=getdate() where FormCode=5001", r[2].Text);
            // The new order's PaidAmount (Price + TransferPrice = 120) is passed to the pay-change
            // procedure together with false.
            Assert.Equal(new object[] { 5001L, 120m, false }, r[6].Parameters.Take(3).Select(p => p.Value));
            Assert.Equal(true, r[7]["@IsCancel"]);
            // Requests with transaction id 0 are left out; every request that ran in the unit
            // commits.
            Assert.All(r.Where(x => x.TransactionId != 0), x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }
    }
}
