/*
 * Covers ReturnReason, which keeps product types in StatusCodeInfo, reason categories in
 * ReturnReasonCategory and reasons in ReturnReasonNew. The tests check reads, renames, soft
 * deletes and name lookups that trim their input. They check how each new code is numbered from
 * the current maximum, inside a transaction of its own. They also check the fallback to
 * returnReason when the joined query finds nothing for a reason id.
 */
using System;
using System.Linq;
using Selnotec.ERP.DAL.Order.AfterSales;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order.AfterSales
{
    public class ReturnReasonTests : StandInTest
    {
        public ReturnReasonTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheCatalogueIsReadRenamedSoftDeletedAndCheckedForNames()
        {
            Server.Query("From ReturnReasonNew(nolock) Where TypeId=@TypeId", call => Answer.Rows(Data.Table("ReasonId,Reason", Data.Row("001", "尺码"))));
            Server.Query("select CodeNo ProductType,CodeDesc ProductTypeName from StatusCodeInfo", call => Answer.Rows(Data.Table("ProductType,ProductTypeName", Data.Row("01", "鞋"))));
            Server.Query("select categoryId,productType,categoryName from ReturnReasonCategory(nolock) where isDelete=0", call => Answer.Rows(Data.Table("categoryId,categoryName", Data.Row(3, "质量"))));
            Server.Query("update StatusCodeInfo set CodeDesc=@CodeDesc", call => Answer.Affected(1));
            Server.Query("update ReturnReasonCategory set categoryName=@CategoryName", call => Answer.Affected(1));
            Server.Query("update ReturnReasonNew set Reason=@Reason", call => Answer.Affected(1));
            // Deletes are soft: product types get Enabled=0, while categories and reasons get
            // isDelete=1.
            Server.Query("update StatusCodeInfo set Enabled=0", call => Answer.Affected(1));
            Server.Query("update ReturnReasonCategory set isDelete=1", call => Answer.Affected(1));
            Server.Query("update ReturnReasonNew set isDelete=1", call => Answer.Affected(1));
            Server.Query("where productType=@ProductType and isDelete=0", call => Answer.Rows(Data.Table("categoryId,categoryName", Data.Row(3, "质量"))));
            Server.Query("select reasonId,reason from ReturnReasonNew(nolock) where categoryId=@CategoryId", call => Answer.Rows(Data.Table("reasonId,reason", Data.Row("001", "开线"))));
            // Answers 01 only for the exact name 鞋 and no row otherwise, so " 鞋 " must be trimmed
            // and no row must mean false.
            Server.Query("and Enabled=1 and codeDesc=@CodeDesc", call => call["@CodeDesc"].Equals("鞋") ? Answer.Scalar("01") : Answer.Empty);
            Server.Query("and productType=@ProductType and categoryName=@CategoryName", call => Answer.Scalar(3));
            Server.Query("and categoryId=@CategoryId and reason=@Reason", call => Answer.Empty);

            ReturnReason reason = new ReturnReason();
            Assert.Equal("尺码", reason.ListByTypeID("0").Tables[0].Rows[0]["Reason"]);
            Assert.Equal("鞋", reason.GetAllProductTypes().Rows[0]["ProductTypeName"]);
            Assert.Equal("质量", reason.GetAllReasonTypes().Rows[0]["categoryName"]);
            reason.UpdateProductType("靴", "admin", "01");
            reason.UpdateReasonType("做工", "3");
            reason.UpdateReasonDetail("001", "开胶");
            reason.DeleteProductType("admin", "01");
            reason.DeleteReasonType("3");
            reason.DeleteReasonDetail("001");
            Assert.Equal(3, reason.GetReturnReasonsByProductType("01").Rows[0]["categoryId"]);
            Assert.Equal("开线", reason.GetDetailReasonsByReasonType("3").Rows[0]["reason"]);
            Assert.True(reason.ValidateProductTypeExists(" 鞋 "));
            Assert.False(reason.ValidateProductTypeExists("帽"));
            Assert.True(reason.ValidateReasonCategoryExists("01", "质量 "));
            Assert.False(reason.ValidateReasonDetailExists("3", "开线"));

            // Call order: 0-2 reads, 3-5 renames, 6-8 soft deletes, 9-10 lookups by type, 11-14
            // existence checks.
            Request[] r = Server.Requests.ToArray();
            Assert.Equal("0", r[0]["@TypeId"]);
            // Rename parameters start with the new name and end with the key.
            Assert.Equal(new object[] { "靴", "admin", "01" }, r[3].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "做工", "3" }, r[4].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "开胶", "001" }, r[5].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "admin", "01" }, r[6].Parameters.Select(p => p.Value));
            Assert.Equal("3", r[7]["@CategoryId"]);
            Assert.Equal("001", r[8]["@ReasonId"]);
            // The detail rename and delete are limited to typeId '0', so reasons that
            // InsertNewRejectReasonDetail writes with typeId '1' are left alone.
            Assert.All(new[] { r[5], r[8] }, x => Assert.EndsWith("where ReasonId=@ReasonId and typeId='0'", x.Text));
            Assert.Equal("01", r[9]["@ProductType"]);
            Assert.Equal("鞋", r[11]["@CodeDesc"]);
            // The trailing space of "质量 " is trimmed before the value is sent.
            Assert.Equal(new object[] { "01", "质量" }, r[13].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "3", "开线" }, r[14].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void NewCodesFollowTheHighestOrStartTheNumberingEachInsertInItsOwnUnit()
        {
            // The lambdas capture this value, so setting it to DBNull.Value later makes every
            // max(...)+1 query in the second round return DBNull.
            object max = 6;
            Server.Query("select max(CodeNo)+1 from StatusCodeInfo", call => Answer.Scalar(max));
            Server.Query("insert into StatusCodeInfo values('退换货原因产品类型'", call => Answer.Affected(1));
            Server.Query("select max(ReasonId)+1 from ReturnReasonNew where typeId=0", call => Answer.Scalar(max));
            Server.Query("select max(ReasonId)+1 from ReturnReasonNew where typeId=1", call => Answer.Scalar(max));
            Server.Query("insert into ReturnReasonNew values(@ReasonId,'0'", call => Answer.Affected(1));
            Server.Query("insert into ReturnReasonNew values(@ReasonId,'1'", call => Answer.Affected(1));
            Server.Query("insert into ReturnReasonCategory values", call => Answer.Affected(1));

            ReturnReason reason = new ReturnReason();
            reason.InsertNewProductType("靴", "admin");
            reason.InsertNewReasonDetail("开胶", "3");
            reason.InsertNewRejectReasonDetail("拒收");
            max = DBNull.Value;
            reason.InsertNewProductType("帽", "admin");
            reason.InsertNewReasonDetail("褪色", "3");
            reason.InsertNewRejectReasonDetail("破损");
            reason.InsertNewReasonType("做工", "01");

            Request[] r = Server.Requests.ToArray();
            // With a maximum of 6, the new code is "6" as text, and product types also send 6 as a
            // number in third place.
            Assert.Equal(new object[] { "6", "靴", 6, "admin" }, r[1].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "6", "开胶", "6", "3" }, r[3].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "6", "拒收", "6" }, r[5].Parameters.Select(p => p.Value));
            // With DBNull, numbering starts at 1, padded to two digits for product types and
            // reject reasons and to three for reason details.
            Assert.Equal(new object[] { "01", "帽", 1, "admin" }, r[7].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "001", "褪色", "001", "3" }, r[9].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "01", "破损", "01" }, r[11].Parameters.Select(p => p.Value));
            // InsertNewReasonType sends the product type and the name without any max query.
            Assert.Equal(new object[] { "01", "做工" }, r[12].Parameters.Select(p => p.Value));
            // Each of the first six inserts pairs its max query and its insert on one nonzero
            // transaction, and the commit shows on the insert.
            for (int i = 0; i < 12; i += 2)
            {
                Assert.NotEqual(0, r[i].TransactionId);
                Assert.Equal(r[i].TransactionId, r[i + 1].TransactionId);
                Assert.Equal(TransactionOutcome.Committed, r[i + 1].Outcome);
            }
            // Six distinct ids mean no two inserts share a transaction.
            Assert.Equal(6, r.Take(12).Select(x => x.TransactionId).Distinct().Count());
            // The category insert runs outside any transaction.
            Assert.Equal(0, r[12].TransactionId);
        }

        [Fact]
        public void AReasonIdWithNoLiveOrdinaryReasonFallsBackToTheOldTable()
        {
            // Returns a row with null productType for 001 and an empty table for any other id.
            Server.Query("left join ReturnReasonCategory(nolock) rc", call => call["@ReasonId"].Equals("001")
                ? Answer.Rows(Data.Table("reasonId,reason,categoryId,productType", Data.Row("001", "开线", 3, null)))
                : Answer.Rows(Data.Table("reasonId,reason,categoryId,productType")));
            Server.Query("select reasonId,reason from returnReason(nolock) where reasonId=@ReasonId", call => Answer.Rows(Data.Table("reasonId,reason", Data.Row("9", "旧原因"))));

            ReturnReason reason = new ReturnReason();
            Assert.Equal(DBNull.Value, reason.GetDetailReasonByReasonId("001").Rows[0]["productType"]);
            Assert.Equal("旧原因", reason.GetDetailReasonByReasonId("9").Rows[0]["reason"]);
            // The joined query runs for both ids, and the returnReason read runs only for 9, whose
            // joined result was empty.
            Assert.Equal(3, Server.Requests.Count);
            Assert.Equal("9", Server.Requests[2]["@ReasonId"]);
        }
    }
}
