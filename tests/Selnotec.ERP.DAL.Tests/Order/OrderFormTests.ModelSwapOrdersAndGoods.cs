/*
 * Tests that OrderForm reads a full order back into an OrderInfo, and that a swap order is
 * written, paid and followed by goods lookups, all against scripted SQL Server replies.
 * DeclareModel scripts the header procedure, the detail, promotion and suit queries, and three
 * w_vip_order counts for order 2012345. Its nulls switch lets one script check both mapped values
 * and null defaults. The swap test scripts every command up front, runs the calls in a fixed
 * order, and then checks Server.Requests by position, so reordering the calls shifts every index
 * it asserts on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public partial class OrderFormTests
    {
        /// <summary>
        /// One goods row shared by the goods lookups. FinalPrice 99.5 surfaces as Price, and
        /// AvilableStockInMainWarehouse, 30, surfaces as AvailableStockInMainWarehouse, as the swap
        /// test checks.
        /// </summary>
        private static DataTable Goods()
        {
            return Data.Table("Id,Name,Unit,Size,Status,FinalPrice,PurchaseArrivalTime,PurchaseNumber,TotalAvailableStock,AvilableStockInMainWarehouse",
                Data.Row("P01", "衬衫", "件", "XL", "在售", 99.5m, "2026-12-10", 20, 50, 30));
        }

        /// <summary>
        /// Scripts every read GetModel makes for order 2012345. When nulls is true, the optional
        /// header columns (ExpressCompanyID, AllPoints, IsFreeze, WebSourceUserName, Weight) and
        /// the line's DistributeAmount, Points and PresentPoint come back as DB nulls instead of
        /// values.
        /// </summary>
        private void DeclareModel(bool nulls)
        {
            DateTime posted = new DateTime(2026, 12, 1, 8, 0, 0);
            // Only form code 2012345 gets a header row. Any other code gets the OrderKit.Rows()
            // answer, which GetModel treats as no order: the second test gets null after this one
            // request.
            Server.Procedure("ProcOrderFormView", "@FormCode bigint", call => (long)call["@FormCode"] != 2012345L ? OrderKit.Rows() : Answer.Rows(Data.Table(
                "UserId,UserName,PostTime,Status,StatusName,Addressee,Province,City,Area,AreaId,Address,Postalcode,Phone,MobilePhone,TransferID,TransferWay,CallBefore,ReceiveTime,Comment,Email,IsCasing,SendHouseSign,ExpressCompanyID,Price,PaidPrice,TransferPrice,PackageSum,AdditionalPrice,PremiumPartPrice,AllPoints,PaymentTypeID,PaymentType,NeedInvoice,InvoiceTitle,InvoiceType,FormType,OrderType,MediaCode,HouseCode,CSNo,CSName,IsFreeze,WebSourceUserName,Weight,TransferStatus,SendCode",
                Data.Row(1001, "zs", posted, 2, "待打印", "张三", "广东", "深圳市", "南山区", "440305", "科技园1号", "518000", "0755-1", "138", "01", "快递", true, "周末", "备注", "a@b.c", false, 0,
                    nulls ? null : (object)7, 199m, 100m, 10m, 3m, 5m, 20m, nulls ? null : (object)300, "05", "网银", true, "公司", "服装", 1, 2, "M01", "0101", "E01", "客服A",
                    nulls ? null : (object)true, nulls ? null : "web", nulls ? null : (object)1.5m, 1, "S001"))));
            // The query is matched on a fragment of its text. The row's LineId 71 is the key that
            // the line-level promotion below attaches to.
            Server.Query("DistributeAmount,IsLargess,IsSpecial,IsShortInSize,Points,PresentPoint FROM OrderDetail where FormCode=2012345", call => Answer.Rows(Data.Table(
                "LineId,ProductCode,ProductName,Unit,OrderAmount,SellPrice,Discount,Size,SuitCode,SuitRowNo,DistributeAmount,IsLargess,IsSpecial,IsShortInSize,Points,PresentPoint",
                Data.Row(71L, "P01", "衬衫", "件", 2, 99.5m, 0.9m, "XL", "S1", 1, nulls ? null : (object)1, false, true, false, nulls ? null : (object)5, nulls ? null : (object)2))));
            // LineID 0 marks an order-level promotion, P1, which lands in order.Promotions. LineID
            // 71 ties P2 to the detail line with that id, where its IsConditionItem true shows up
            // on line.Promotions.
            Server.Query("SELECT LineID,PromotionId,PromotionName,IsConditionItem FROM OrderPromotion where FormCode=2012345", call => Answer.Rows(Data.Table("LineID,PromotionId,PromotionName,IsConditionItem",
                Data.Row(0L, "P1", "满200减20", false), Data.Row(71L, "P2", "买一送一", true))));
            Server.Query("select SuitCode,SuitName,SuitRowNo,VPrice,Price from orderSuit where FormCode=2012345", call => Answer.Rows(Data.Table("SuitCode,SuitName,SuitRowNo,VPrice,Price", Data.Row("S1", "套装", 1, 199m, 219m))));
            // The three counts 1, 0 and 1 become the flags IsContainVipMemberAreaProductPre,
            // IsPointsEqualFreightHistory and IsPointsEqualFreightPre. The expected true, false,
            // true shows that a nonzero count reads as true.
            Server.Query("FROM w_vip_order WHERE OrderCode = 2012345 AND Status <> -1", call => Answer.Scalar(1));
            Server.Query("FROM w_vip_order WHERE OrderCode = 2012345 AND History = 1 AND Status <> -1", call => Answer.Scalar(0));
            Server.Query("FROM w_vip_order WHERE OrderCode = 2012345 AND IsPoint = 1 AND Status <> -1", call => Answer.Scalar(1));
        }

        [Fact]
        public void GetModelMapsTheOrderWithItsLinesPromotionsSuitsAndVipFlags()
        {
            DeclareModel(false);

            OrderInfo order = new OrderForm().GetModel(2012345);

            // FormType 1 and OrderType 2 come back as the bytes OrderSourceCode and OrderTypeCode.
            // Status 2 becomes StatusCode and Id is the requested code as a long.
            Assert.Equal(new object[] { 2012345L, 1001, "zs", 2, "待打印", "0101", "05", (byte)1, (byte)2, "S001", 1, true, "web", 1.5m },
                new object[] { order.Id, order.UserID, order.UserName, order.StatusCode, order.StatusName, order.HouseCode, order.PaymentTypeId, order.OrderSourceCode, order.OrderTypeCode, order.SendCode, order.TransferStatus, order.IsFreeze, order.WebSourceUserName, order.Weight });
            Assert.Equal(new object[] { "张三", "440305", "01", true, false, 0, 7 }, new object[] { order.ShipInfo.Addressee, order.ShipInfo.AreaId, order.ShipInfo.TransferId, order.ShipInfo.CallBefore, order.ShipInfo.IsCasing, order.ShipInfo.SendHouseSign, order.ShipInfo.ExpressCompanyId });
            // Price, PaidPrice, TransferPrice and PremiumPartPrice feed GoodsSum, PaidSum, Freight
            // and DiscountSum. For example, TransferPrice 10 becomes Freight 10.
            Assert.Equal(new object[] { 199m, 100m, 10m, 3m, 5m, 20m, 300 }, new object[] { order.SumInfo.GoodsSum, order.SumInfo.PaidSum, order.SumInfo.Freight, order.SumInfo.PackageSum, order.SumInfo.AdditionalSum, order.SumInfo.DiscountSum, order.SumInfo.AllPoints });
            Assert.Equal(new object[] { true, "公司", "E01", "客服A" }, new object[] { order.InvoiceInfo.NeedInvoice, order.InvoiceInfo.Title, order.OperatorInfo.CsNo, order.OperatorInfo.CsName });
            OrderDetailInfo line = order.Details.Single();
            // SuitRowNo 1 becomes SuitSerial, and IsSpecial and IsLargess keep their own columns
            // even though they sit side by side.
            Assert.Equal(new object[] { 71L, "P01", 2, 99.5m, 0.9m, "XL", true, false, "S1", 1, 5, 1, 2 }, new object[] { line.LineId, line.ProductCode, line.OrderAmount, line.SellPrice, line.Discount, line.Size, line.IsSpecial, line.IsLargess, line.SuitCode, line.SuitSerial, line.Points, line.DistributeAmount, line.PresentPoint });
            Assert.Equal("P1", order.Promotions.Single().Promotion.Id);
            Assert.True(line.Promotions.Single().IsConditionItem);
            Assert.Equal(new object[] { "S1", "套装", 1, 199m, 219m }, new object[] { order.Suits[0].Code, order.Suits[0].Name, order.Suits[0].SuitSerial, order.Suits[0].VPrice, order.Suits[0].Price });
            Assert.Equal(new[] { true, false, true }, new[] { order.IsContainVipMemberAreaProductPre, order.IsPointsEqualFreightHistory, order.IsPointsEqualFreightPre });
            // The header procedure gets the code as a bigint, so the stored value is the long
            // 2012345.
            Assert.Equal(2012345L, Server.Requests[0]["@FormCode"]);
        }

        [Fact]
        public void GetModelTakesNullsAsDefaultsAndGivesNullForAMissingOrder()
        {
            DeclareModel(true);

            OrderInfo order = new OrderForm().GetModel(2012345);
            // With nulls on, each optional column falls back to its type default, and the string
            // falls back to empty rather than null.
            Assert.Equal(new object[] { 0, 0, false, "", 0m }, new object[] { order.ShipInfo.ExpressCompanyId, order.SumInfo.AllPoints, order.IsFreeze, order.WebSourceUserName, order.Weight });
            OrderDetailInfo line = order.Details.Single();
            Assert.Equal(new[] { 0, 0, 0 }, new[] { line.Points, line.DistributeAmount, line.PresentPoint });

            // Clearing drops both the scripts and the request log, so the script is declared again
            // before GetModel(2012399). The single request then proves no detail or VIP query runs
            // for a missing order.
            Server.Clear();
            DeclareModel(true);
            Assert.Null(new OrderForm().GetModel(2012399));
            Assert.Single(Server.Requests);
        }

        [Fact]
        public void ASwapOrderIsCreatedWithLinesAndPricesThenPaidAndTheGoodsLookedUp()
        {
            // The output parameter @FormCode, 3010, is what CreateSwapOrder writes back into
            // swap.Id and then uses as the form code for lines and prices.
            Server.Procedure("ProcOrderFormInsertSwap", "@FormCode bigint output, @returnWay int, @NoticeCode varchar(50), @returnsCode varchar(50), @Price decimal(18,2), @TransferPrice decimal(18,2), @areaId varchar(20)", call => Data.Outputs("@FormCode", 3010L));
            Server.Procedure("ProcOrderDetailInsert6", "@FormCode bigint, @ProductCode nvarchar(50), @ProductName nvarchar(100), @Unit nchar(10), @Size nvarchar(20), @OrderAmount int, @SellPrice decimal(18,2), @Discount decimal(18,3), @lineid bigint output", call => Data.Outputs("@lineid", 1L));
            Server.Query("INSERT INTO OrderPrices(FormCode,PriceTypeId,Amount)", call => Answer.Affected(2));
            // PayForSwapOrder returns the procedure's @diff output, 5.
            Server.Procedure("ProcOrderFormPayChange", PayChange, call => Data.Outputs("@diff", 5m));
            // The expected 30 equals 50 minus 20: the row with Direction true counts toward the
            // amount and the row with Direction false counts against it.
            Server.Procedure("ProcOrderFormPayChangeEx2", PayChangeEx, call => Answer.Rows(Data.Table("Amount,Direction", Data.Row(50m, true), Data.Row(20m, false))));
            Server.Query("select count(*) from OrderPayment where Formcode=3010 and IsCancel=0", call => Answer.Scalar(1));
            Server.Query("select * from View_GoodsForOrder where productserialcode=", call => Answer.Rows(Goods()));
            // The id P'02 must appear with its quote doubled inside the IN list. The script
            // answers with one row, so the result is Single.
            Server.Query("select * from View_GoodsForOrder where   [ProductCode] in ('P01','P''02')", call => Answer.Rows(Goods()));
            // The suit code decides the answer: S1 gets 3, and any other suit gets DBNull, which
            // GetDistributeAmount turns into the 0 asserted below.
            Server.Query("Select DistributeAmount From OrderDetail where FormCode=@FormCode", call => "S1".Equals(call["@SuitCode"]) ? Answer.Scalar(3) : Answer.Scalar(DBNull.Value));

            SwapOrder swap = new SwapOrder { ReturnWay = 2, NoticeId = "N001", AcceptId = "A001", TotalSum = 219m, Details = Lines(), PriceDetails = new List<OrderPriceDetail> { new OrderPriceDetail { PriceType = 1, Sum = 10m }, new OrderPriceDetail { PriceType = 3, Sum = -5m } } };
            swap.SumInfo.GoodsSum = 199m;
            swap.SumInfo.Freight = 10m;
            swap.ShipInfo = new OrderShipInfo { AreaId = "440305" };
            OrderForm dal = new OrderForm();
            dal.CreateSwapOrder(swap);
            Assert.Equal(3010L, swap.Id);
            Assert.Equal(5m, dal.PayForSwapOrder(swap));
            Assert.Equal(30m, dal.PayForReplacementNoRefund(swap));
            Assert.True(dal.IsUsedGiftCard(3010));
            GoodsForOrderDTO goods = dal.GetGoodsInSameSerail("P01").Single();
            Assert.Equal(new object[] { "P01", "衬衫", 99.5m, 20, 50, 30 }, new object[] { goods.Id, goods.Name, goods.Price, goods.PurchaseNumber, goods.TotalAvailableStock, goods.AvailableStockInMainWarehouse });
            Assert.Single(dal.GetGoodsByProductIds(new List<string> { "P01", "P'02" }));
            Assert.Equal(3, dal.GetDistributeAmount(2012345, "P01", "S1", 1));
            Assert.Equal(0, dal.GetDistributeAmount(2012345, "P01", "", 0));

            IReadOnlyList<Request> r = Server.Requests;
            // The swap procedure is sent GoodsSum 199 as @Price and Freight 10 as @TransferPrice,
            // not TotalSum.
            Assert.Equal(new object[] { 2, "N001", "A001", 199m, 10m, "440305" }, new[] { "@returnWay", "@NoticeCode", "@returnsCode", "@Price", "@TransferPrice", "@areaId" }.Select(n => r[0][n]));
            Assert.Equal(new object[] { 3010L, "P01", "O'Neil衬衫", 2, 99.5m, 0.9m }, new[] { "@FormCode", "@ProductCode", "@ProductName", "@OrderAmount", "@SellPrice", "@Discount" }.Select(n => r[1][n]));
            // Each price detail becomes its own INSERT, joined into one command text. The amounts
            // keep their sign, as in 10 and -5.
            Assert.Equal("INSERT INTO OrderPrices(FormCode,PriceTypeId,Amount) VALUES(3010,1,10);INSERT INTO OrderPrices(FormCode,PriceTypeId,Amount) VALUES(3010,3,-5);", r[2].Text);
            // r[3] is PayChange and gets 209, not the TotalSum of 219. r[4] is PayChangeEx2 and
            // gets 219 with false.
            Assert.Equal(new object[] { 3010L, 209m }, r[3].Values().Take(2));
            Assert.Equal(new object[] { 3010L, 219m, false }, r[4].Values().Take(3));
            // r[6] is GetGoodsInSameSerail, which passes the product code as @ClothesCode.
            Assert.Equal("P01", r[6]["@ClothesCode"]);
            // r[8] is the S1 call of GetDistributeAmount. Its parameters come in order: form code,
            // product, suit, suit row.
            Assert.Equal(new object[] { 2012345L, "P01", "S1", 1 }, r[8].Values());
        }
    }
}
