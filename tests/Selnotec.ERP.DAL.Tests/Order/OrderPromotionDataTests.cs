/*
 * Checks that ClearAndInsert deletes an order's promotions and writes the new list as one batched
 * INSERT. It also checks that Insert with an empty list sends nothing, and that both lookups query
 * by form code. The five requests expected are the delete, the insert, two IsAppliedPromotion
 * checks and one GetPromotionByFormCode.
 */
using System.Collections.Generic;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class OrderPromotionDataTests : StandInTest
    {
        public OrderPromotionDataTests(StandInFixture fixture) : base(fixture) { }

        private static OrderPromotionInfo Promotion(string id, string name)
        {
            return new OrderPromotionInfo { Promotion = new PromotionInfo(id, name, false) };
        }

        [Fact]
        public void ClearAndInsertReplacesThePromotionsAndTheLookupsReadThem()
        {
            Server.Query("Delete OrderPromotion where formcode=2012345", call => Answer.Affected(1));
            Server.Query("INSERT INTO OrderPromotion(FormCode,LineID,PromotionId,PromotionName)", call => Answer.Affected(2));
            // Only promotion id P1 answers a row. Any other id gets no result, which
            // IsAppliedPromotion turns into false.
            Server.Query("Select 1 from OrderPromotion(nolock) where formcode=2012345 and promotionid=@promotionId", call => "P1".Equals(call["@promotionId"]) ? Answer.Scalar(1) : Answer.Empty);
            Server.Query("Select distinct promotionname from OrderPromotion(nolock) where formcode=2012345", call => Data.One("promotionname", "满200减20"));

            OrderPromotionData dal = new OrderPromotionData();
            dal.ClearAndInsert(2012345, new List<OrderPromotionInfo> { Promotion("P1", "满200减20"), Promotion("P2", "买一送一") });
            // An empty list is expected to send no request; the count of five asserted below
            // depends on it.
            dal.Insert(2012345, new List<OrderPromotionInfo>());

            Assert.True(dal.IsAppliedPromotion(2012345, "P1"));
            Assert.False(dal.IsAppliedPromotion(2012345, "P9"));
            Assert.Equal("满200减20", dal.GetPromotionByFormCode(2012345).First());
            Request insert = Server.Requests[1];
            // The form code and a LineID of 0 are written into the text as literals. The id and
            // name of each promotion go as numbered parameters, so two promotions give four
            // values.
            Assert.Contains("VALUES(2012345,0,@promotionId1,@promotionName1);", insert.Text);
            Assert.Equal(new object[] { "P1", "满200减20", "P2", "买一送一" }, insert.Values());
            Assert.Equal(5, Server.Requests.Count);
        }
    }
}
