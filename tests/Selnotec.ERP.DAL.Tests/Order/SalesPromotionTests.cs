/*
 * Checks the campaign flags, code lists, category test and gift lookup of SalesPromotion, each
 * against a procedure registered by name. Requests are indexed by call order (six flags, then the
 * code lists, two category checks and the gift lookup at 15), so inserting a call shifts every
 * index checked at the end. The second test shows that GetTenpayProducts gives null both when its
 * procedure answers nothing and when it answers an empty string.
 */
using System;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class SalesPromotionTests : StandInTest
    {
        public SalesPromotionTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void TheCampaignChecksAndCodeListsReadWhatTheProceduresGive()
        {
            DateTime time = new DateTime(2026, 12, 1);
            foreach (string proc in new[] { "IsOver_HD", "IsOver_Polo", "IsOver_0806", "IsOver_0808", "IsOver_199Add1", "IsOver_0825" })
            {
                // A flag is true only for names ending in 8 or HD, which gives HD and 0808 true
                // and the other four false.
                bool over = proc.EndsWith("8") || proc.EndsWith("HD");
                Server.Procedure(proc, "@Time datetime, @IsOver bit output", call => Data.Outputs("@IsOver", over));
            }
            Server.Procedure("GetCodes1_0825", "", call => Answer.Scalar("A1"));
            // No answer here becomes an empty string from GetCodes2_0825.
            Server.Procedure("GetCodes2_0825", "", call => Answer.Empty);
            // GetTenpayProducts splits this comma-separated value into P01 and P02.
            Server.Procedure("GetCodes_TenPay", "", call => Answer.Scalar("P01,P02"));
            Server.Procedure("w_Select_Largess", "", call => Data.One("Code", "L1"));
            Server.Procedure("GetCodes_0408", "@Time datetime", call => Data.One("Code", "C0408"));
            Server.Procedure("GetCodes_0506", "@Time datetime", call => Data.One("Code", "C0506"));
            Server.Procedure("GetCodes_0727", "@time datetime", call => Data.One("Code", "C0727"));
            // IsClothesInWebCategory reads the procedure's return status: P01 gets 2 and gives
            // true, and any other code gets 0 and gives false.
            Server.Procedure("SP_ClothesCodeIsInCate", "@ClothesCode nvarchar(50), @CategoryId int", call => new Answer { ReturnStatus = "P01".Equals(call["@ClothesCode"]) ? 2 : 0 });
            Server.Procedure("ProcPromotion_0621", "@formcode bigint, @Price decimal(18,2)", call => Data.One("Gift", "G1"));

            SalesPromotion dal = new SalesPromotion();
            Assert.Equal(new[] { true, false, false, true, false, false },
                new[] { dal.IsHDOver(time), dal.IsPoloOver(time), dal.Is0806Over(time), dal.Is0808Over(time), dal.Is199Add1Over(time), dal.Is0825Over(time) });
            Assert.Equal("A1", dal.GetCodes1_0825());
            Assert.Equal("", dal.GetCodes2_0825());
            Assert.Equal(new[] { "P01", "P02" }, dal.GetTenpayProducts());
            Assert.Equal("L1", dal.GetChoice().First());
            Assert.Equal("C0408", dal.GetCodes_0408(time).First());
            Assert.Equal("C0506", dal.GetCodes_0506(time).First());
            Assert.Equal("C0727", dal.GetCodes_0727(time).First());
            Assert.True(dal.IsClothesInWebCategory("P01", 12));
            Assert.False(dal.IsClothesInWebCategory("P02", 12));
            using (SqlDataReader reader = dal.Promotion0621(2012345, 199m))
            {
                Assert.True(reader.Read());
                Assert.Equal("G1", reader[0]);
            }

            Assert.Equal(time, Server.Requests[0]["@Time"]);
            // Index 8 is the TenPay call, after six flags and two 0825 code lists, and a
            // procedure's request text is its name in brackets.
            Assert.Equal("[GetCodes_TenPay]", Server.Requests[8].Text);
            Assert.Equal(new object[] { "P01", 12 }, new[] { Server.Requests[13]["@ClothesCode"], Server.Requests[13]["@CategoryId"] });
            Assert.Equal(new object[] { 2012345L, 199m }, Server.Requests[15].Values());
        }

        [Fact]
        public void NoTenpayProductsGivesNull()
        {
            string codes = null;
            // The handler reads codes when it is called, so changing codes below changes the
            // answer for the next call.
            Server.Procedure("GetCodes_TenPay", "", call => codes == null ? Answer.Empty : Answer.Scalar(codes));

            Assert.Null(new SalesPromotion().GetTenpayProducts());
            codes = "";
            // An empty answer gives null just as a missing one does.
            Assert.Null(new SalesPromotion().GetTenpayProducts());
        }
    }
}
