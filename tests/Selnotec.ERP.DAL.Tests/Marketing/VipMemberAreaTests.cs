/*
 * Checks VipMemberArea: whether a user qualifies for member-area benefits, and whether a quoted
 * SKU list or a single product code is a VIP product. The Users answer is 1 only when the
 * statement text ends in "= 1001", so the user id is written into the SQL text. SKUs and product
 * codes go as parameters instead.
 */
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Marketing;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Marketing
{
    public class VipMemberAreaTests : StandInTest
    {
        public VipMemberAreaTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TellsVipMembersAndVipProducts()
        {
            Server.Query("WHERE u.Source <> 5 AND u.Source <> 8 AND u.IsOld = 1", call => Answer.Scalar(call.Text.EndsWith("= 1001") ? 1 : 0));
            // The list "'A01', 'B''02'" is split, unquoted and has its doubled quotes undone into
            // @Sku0 and @Sku1, as requests[2] shows.
            Server.Query("FROM Clothes(nolock) WHERE clothescode in (@Sku0,@Sku1)", call => Data.One("ProductCode", "P01"));
            // A table with no rows makes IsVipMemberAreaProduct false.
            Server.Query("from w_Vip_Products(nolock) where ProductCode=@ProductCode", call => Answer.Rows(Data.Table("x")));

            VipMemberArea dal = new VipMemberArea();
            Assert.True(dal.EntitledEnjoyMemberAreaAdvantages(1001));
            Assert.False(dal.EntitledEnjoyMemberAreaAdvantages(1002));
            Assert.True(dal.ContainVipMemberAreaProduct("'A01', 'B''02'"));
            Assert.False(dal.ContainVipMemberAreaProduct(" , "));
            Assert.False(dal.IsVipMemberAreaProduct("P02"));

            Request[] requests = Server.Requests.ToArray();
            // Only 4 requests: two user checks, one SKU lookup and one product lookup. A list with
            // no codes, such as " , ", returns false without querying.
            Assert.Equal(4, requests.Length);
            Assert.Equal(new object[] { "A01", "B'02" }, new[] { "@Sku0", "@Sku1" }.Select(n => requests[2][n]));
            Assert.Equal("P02", requests[3]["@ProductCode"]);
        }
    }
}
