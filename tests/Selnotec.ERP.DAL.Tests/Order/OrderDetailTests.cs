/*
 * Tests OrderDetail. The first test calls each simple method against declared procedures and
 * queries, then checks results and recorded parameters by call order. The other two cover
 * ClearAndAdd. It deletes an order's lines, inserts each line, may call
 * ProcOrderDetailUpdateForOrder, inserts any suits and rebuilds the notice, all in one
 * transaction. It commits only when every step succeeds, rolls back when the update-for-order
 * returns status 0 or a step raises an error, and sends nothing when there are no lines or the
 * form code is 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class OrderDetailTests : StandInTest
    {
        public OrderDetailTests(StandInFixture fixture) : base(fixture) { }

        private const string DetailInsert = "@FormCode bigint, @ProductCode nvarchar(50), @ProductName nvarchar(100), @Unit nvarchar(10), @OrderAmount int, @SellPrice decimal(18,2), @Size nvarchar(20), @SuitCode nvarchar(50), @SuitRowNo int, @Points int";

        [Fact]
        public void TheLinesOfAnOrderAreWrittenChangedPrintedAndListed()
        {
            Server.Procedure("ProcOrderDetailInsert_AddPoints", DetailInsert + ", @ProductType nvarchar(20)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderDetailDelete", "@FormCode bigint, @ProductCode nvarchar(50), @SuitCode nvarchar(50), @SuitRowNo int", call => Answer.Affected(1));
            Server.Procedure("ProcOrderDetailDeleteAll", "@FormCode bigint", call => Answer.Affected(3));
            Server.Procedure("ProcOrderDetailUpdateSellPrice", "@FormCode bigint, @ProductCode nvarchar(50), @SuitCode nvarchar(50), @SuitRowNo int, @SellPrice decimal(18,2)", call => Answer.Affected(1));
            Server.Procedure("ProcOrderDetailModifyCardNum", "@FormCode bigint, @Num int, @Result bit output", call => Data.Outputs("@Result", true));
            Server.Procedure("ProcOrderDetailDelCard", "@FormCode bigint, @Result bit output", call => Data.Outputs("@Result", false));
            // Each of these answers with its own name and the form code it received, so First()
            // shows which procedure a method calls.
            foreach (string proc in new[] { "ProcOrderDetailSelectByFormCode", "ProcOrderDetailPrintByFormCode", "ProcAcceptDetailPrintByFormCode", "ProcAcceptDetailPrintReturnByFormCodeEx", "ProcOrderDetailPrintHouseByFormCode", "ProcOrderDetailSelectProduct" })
            {
                string name = proc;
                Server.Procedure(name, "@FormCode bigint", call => Answer.Rows(Data.Table("Proc,FormCode", Data.Row(name, call["@FormCode"]))));
            }
            Server.Procedure("ProcOrderDetailSelectSuitProduct", "@FormCode bigint, @SuitCode nvarchar(50), @SuitRowNo int", call => OrderKit.Rows(4));
            Server.Procedure("ProcOrderDetailByProvince", "@Province nvarchar(50), @Begin datetime, @End datetime", call => OrderKit.Rows(5));
            Server.Procedure("ProcOrderDetailByArea", "@Province nvarchar(50), @City nvarchar(50), @Area nvarchar(50), @Begin datetime, @End datetime", call => OrderKit.Rows(6));
            Server.Query("Select *, isnull(Points, 0) OrderPoints from OrderDetail where FormCode=2012345", call => Answer.Rows(Data.Table("ProductCode,OrderPoints", Data.Row("P01", 10))));
            // Only "A1" gets a row. For any other code the table is empty, and GetReturnCash must
            // return 0m.
            Server.Query("select isnull(ReturnCash,0.00) as ReturnCash from AcceptForm where AcceptCode=@AcceptCode", call => "A1".Equals(call["@AcceptCode"]) ? Data.One("ReturnCash", 25.5m) : Answer.Rows(Data.Table("ReturnCash")));
            Server.Query("select FormCode 订单号,ProductCode 商品编码", call => OrderKit.Rows(7));
            Server.Query("sum(OrderAmount) 数量", call => OrderKit.Rows(8));
            Server.Query("sum(OrderAmount) Amount from OrderDetail(nolock) where formcode=@FormCode", call => OrderKit.Rows(9));
            // The scalar is 12 only when the condition reaches the SQL text. Otherwise it is
            // DBNull, which SumProductsByCondition must turn into 0.
            Server.Query("select sum(OrderAmount) from OrderDetail(nolock)", call => Answer.Scalar(call.Text.Contains("status=1") ? (object)12 : DBNull.Value));
            Server.Query("select d.*,c.ForOrder ForOrder", call => OrderKit.Rows(10));
            // A count of 2 makes ExistsProduct true, so any count above zero counts as found.
            Server.Query("and ProductCode like @ProductCode + '%'", call => Answer.Scalar(2));
            Server.Query("s.QualityPos  FROM OrderDetail od", call => Data.One("QualityPos", "A-01"));

            OrderDetail dal = new OrderDetail();
            DateTime day = new DateTime(2026, 12, 1);
            dal.Add(2012345, "P01", "衬衫", "件", 2, 99.5m, "XL", "", 0, 10, "普通");
            dal.Delete(2012345, "P01", "", 0);
            dal.Delete(2012345);
            dal.UpdateSellPrice(2012345, "P01", "", 0, 89m);
            Assert.True(dal.UpdateCardNum(2012345, 3));
            Assert.False(dal.DelCard(2012345));
            Assert.Equal("ProcOrderDetailSelectByFormCode", dal.ListDataTableByFormCode(2012345).First());
            Assert.Equal("ProcOrderDetailPrintByFormCode", dal.PrintTableByFormCode(2012345).First());
            Assert.Equal("ProcAcceptDetailPrintByFormCode", dal.PrintExchangeTableByFormCode(2012345).First());
            Assert.Equal("ProcAcceptDetailPrintReturnByFormCodeEx", dal.PrintReturnTableByFormCode(2012345).First());
            Assert.Equal("ProcOrderDetailPrintHouseByFormCode", dal.PrintHouseTableByFormCode(2012345).First());
            Assert.Equal("ProcOrderDetailSelectProduct", dal.ListEveryProducts(2012345).First());
            Assert.Equal(4L, dal.ListSuitProduct(2012345, "S1", 1).First());
            Assert.Equal(5L, dal.GetByProvince("广东", day, day.AddDays(7)).First());
            Assert.Equal(6L, dal.GetByArea("广东", "深圳市", "南山区", day, day.AddDays(7)).First());
            using (SqlDataReader reader = dal.ListByFormCode(2012345))
            {
                Assert.True(reader.Read());
                Assert.Equal(10, reader["OrderPoints"]);
            }
            Assert.Equal(25.5m, dal.GetReturnCash("A1"));
            Assert.Equal(0m, dal.GetReturnCash("A2"));
            Assert.Equal(7L, dal.GetByCondition(" where status=1").First());
            Assert.Equal(8L, dal.GetSumByCondition(" where status=1").First());
            Assert.Equal(9L, dal.GetSumAndUnitByCondition("2012345").First());
            Assert.Equal(12, dal.SumProductsByCondition(" where status=1"));
            Assert.Equal(0, dal.SumProductsByCondition(" where status=9"));
            Assert.Equal(10L, dal.GetDetailWithForOrder(2012345).First());
            Assert.True(dal.ExistsProduct("P01"));
            Assert.Equal("A-01", dal.GetDisuseOrderDetail("2012345").First());

            // Request order: 0 Add, 1 and 2 the two Delete calls, 3 UpdateSellPrice, 4
            // UpdateCardNum, 5 DelCard, 6 to 11 the six form-code reads, 12 ListSuitProduct, 13
            // GetByProvince, 14 GetByArea, 15 ListByFormCode, 16 and 17 GetReturnCash, 18
            // GetByCondition, 19 GetSumByCondition, 20 GetSumAndUnitByCondition, 21 and 22
            // SumProductsByCondition, 23 GetDetailWithForOrder, 24 ExistsProduct, 25
            // GetDisuseOrderDetail.
            IReadOnlyList<Request> r = Server.Requests;
            Assert.Equal(new object[] { 2012345L, "P01", "衬衫", "件", 2, 99.5m, "XL", "", 0, 10, "普通" }, r[0].Values());
            Assert.Equal(new object[] { 2012345L, "P01", "", 0 }, r[1].Values());
            Assert.Equal(new object[] { 2012345L, "P01", "", 0, 89m }, r[3].Values());
            // The @Result output goes in as DBNull after the two inputs.
            Assert.Equal(new object[] { 2012345L, 3, DBNull.Value }, r[4].Values());
            Assert.Equal(new object[] { 2012345L, "S1", 1 }, r[12].Values());
            Assert.Equal(new object[] { "广东", "深圳市", "南山区", day, day.AddDays(7) }, r[14].Values());
            Assert.Equal("A1", r[16]["@AcceptCode"]);
            // GetByCondition places the condition inside a subquery over OrderForm and closes the
            // bracket after it.
            Assert.EndsWith("from OrderForm as vo(nolock)  where status=1 )", r[18].Text);
            // GetSumAndUnitByCondition sends its string argument as @FormCode without converting
            // it.
            Assert.Equal("2012345", r[20]["@FormCode"]);
            Assert.Equal("P01", r[24]["@ProductCode"]);
        }

        /// <summary>
        /// Two lines in the same suit. The first has null Points, and the second has 5.
        /// </summary>
        private static DataTable Lines()
        {
            return Data.Table("ProductCode,ProductName,Unit,OrderAmount,SellPrice,Size,SuitCode,SuitRowNo,Points",
                Data.Row("P01", "衬衫", "件", 1, 99m, "L", "S1", 1, null),
                Data.Row("P02", "长裤", "条", 2, 120m, "32", "S1", 1, 5));
        }

        /// <summary>
        /// forOrderResult becomes the return status of ProcOrderDetailUpdateForOrder. With 1,
        /// ClearAndAdd goes on; with 0, it returns false and rolls back.
        /// </summary>
        private void DeclareClearAndAdd(int forOrderResult)
        {
            Server.Procedure("ProcOrderDetailDeleteAll", "@FormCode bigint", call => Answer.Affected(3));
            Server.Procedure("ProcOrderDetailInsert2", DetailInsert, call => Answer.Affected(1));
            Server.Procedure("ProcOrderDetailUpdateForOrder", "@FormCode bigint, @HouseCode nvarchar(10), @oper bit", call => new Answer { ReturnStatus = forOrderResult });
            Server.Procedure("ProcOrderSuitInsert", "@FormCode bigint, @SuitRowNo int, @SuitCode nvarchar(50), @SuitName nvarchar(100), @VPrice decimal(18,2), @Price decimal(18,2)", call => Answer.Affected(1));
            Server.Procedure("ProcNoticeClearAndAdd", "@FormCode bigint", call => Answer.Affected(1));
        }

        [Fact]
        public void ClearAndAddRewritesLinesSuitsAndNoticeInOneCommittedTransaction()
        {
            DeclareClearAndAdd(1);
            DataTable suits = Data.Table("SuitRowNo,SuitCode,SuitName,VPrice,Price", Data.Row(1, "S1", "套装", 199m, 219m));

            Assert.True(new OrderDetail().ClearAndAdd(2012345, Lines(), suits, 1));

            IReadOnlyList<Request> r = Server.Requests;
            Assert.Equal(new[] { "ProcOrderDetailDeleteAll", "ProcOrderDetailInsert2", "ProcOrderDetailInsert2", "ProcOrderDetailUpdateForOrder", "ProcOrderSuitInsert", "ProcNoticeClearAndAdd" }, r.Select(x => x.Text));
            // The null Points of the first line is sent as 0.
            Assert.Equal(new object[] { 2012345L, "P01", "衬衫", "件", 1, 99m, "L", "S1", 1, 0 }, r[1].Values());
            Assert.Equal(5, r[2]["@Points"]);
            // @HouseCode is sent empty and @oper as false.
            Assert.Equal(new object[] { 2012345L, "", false }, new[] { r[3]["@FormCode"], r[3]["@HouseCode"], r[3]["@oper"] });
            Assert.Equal(new object[] { 2012345L, 1, "S1", "套装", 199m, 219m }, r[4].Values());
            // All six requests share one transaction, and each ends committed.
            Assert.Single(r.Select(x => x.TransactionId).Distinct());
            Assert.All(r, x => Assert.Equal(TransactionOutcome.Committed, x.Outcome));
        }

        [Fact]
        public void ClearAndAddRollsBackWhenStockCannotBeHeldOrAStepFailsAndSendsNothingWithoutLines()
        {
            DeclareClearAndAdd(0);

            // With status 0 the run stops after the delete, the two inserts and the
            // update-for-order. Those four requests are all rolled back.
            Assert.False(new OrderDetail().ClearAndAdd(2012345, Lines(), null, 12));
            Assert.Equal(4, Server.Requests.Count);
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));

            Server.Clear();
            DeclareClearAndAdd(1);
            // This replaces the notice procedure with one that raises error 547.
            Server.Procedure("ProcNoticeClearAndAdd", "@FormCode bigint", call => Answer.Fail(547, "The UPDATE statement conflicted with the FOREIGN KEY constraint."));
            // The SqlException with number 547 reaches the caller instead of a false result.
            Assert.Equal(547, Assert.Throws<SqlException>(() => new OrderDetail().ClearAndAdd(2012345, Lines(), null, 5)).Number);
            // With 5 as the last argument and no suits, ClearAndAdd calls neither the
            // update-for-order nor the suit insert.
            Assert.Equal(new[] { "ProcOrderDetailDeleteAll", "ProcOrderDetailInsert2", "ProcOrderDetailInsert2", "ProcNoticeClearAndAdd" }, Server.Requests.Select(x => x.Text));
            Assert.All(Server.Requests, x => Assert.Equal(TransactionOutcome.RolledBack, x.Outcome));

            Server.Clear();
            // DataTable.Clone copies only the columns, so with no lines ClearAndAdd returns false
            // without sending anything. A form code of 0 does the same.
            Assert.False(new OrderDetail().ClearAndAdd(2012345, Lines().Clone(), null, 1));
            Assert.False(new OrderDetail().ClearAndAdd(0, Lines(), null, 1));
            Assert.Empty(Server.Requests);
        }
    }
}
