/*
 * Checks the user marketing class. It clears one label column for all rows and writes a follow-up
 * row from a sheet's values. It also runs a follow-up update that builds its set clause only from
 * the columns whose value is not "1". Calls that have nothing to do send no request, which the
 * request counts confirm.
 */
using System;
using System.Linq;
using Selnotec.ERP.DAL.Customer;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Customer
{
    public class UserMarketingDALTests : StandInTest
    {
        public UserMarketingDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ClearsALabelAndWritesAFollowUpFromASheet()
        {
            Server.Query("update userMarketing set [Label3]=''", call => Answer.Affected(9));
            Server.Query("Update userMarketing set  EmailValidName=@EmailValidName,EmailUpdateTime=getdate()", call => Answer.Affected(1));

            UserMarketingDAL dal = new UserMarketingDAL();
            dal.UpdateUserLabel("Label3");
            // An empty column name sends nothing, which is why only two requests are recorded.
            dal.UpdateUserLabel("");
            string[] values = Enumerable.Range(1, 22).Select(i => "v" + i).ToArray();
            // The 21 values v1 to v21, the memo "1" and the user id make up the 23 parameters
            // checked below. v1 maps to @EmailValidName, v10 to @AddressValidName, v11 to @Label1,
            // v20 to @Label10 and v21 to @UnionUser.
            dal.UpdateUserMarketingFromExcel("1001", values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7], values[8], values[9],
                values[10], values[11], values[12], values[13], values[14], values[15], values[16], values[17], values[18], values[19], values[20], "1");

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(2, requests.Length);
            Assert.Equal(new object[] { "1001", "v1", "v10", "v11", "v20", "v21", "1" }, new[] { "@UserID", "@EmailValidName", "@AddressValidName", "@Label1", "@Label10", "@UnionUser", "@Memo" }.Select(n => requests[1][n]));
            Assert.Equal(23, requests[1].Parameters.Count);
        }

        [Fact]
        public void AFollowUpSetsOnlyTheColumnsNotMarkedOne()
        {
            Server.Query("Update userMarketing set", call => Answer.Affected(1));

            UserMarketingDAL dal = new UserMarketingDAL();
            // Only positions 1, 6, 10, 20 and 22 differ from "1", so only those columns are set.
            // The null memo still counts as a change and is sent as DBNull.Value.
            dal.UpdateUserMarketing("1001", "有效", "1", "1", "1", "1", "北京", "1", "1", "1", "无效", "1", "1", "1", "1", "1", "1", "1", "1", "1", "标签", "1", null);
            dal.UpdateUserMarketing("1002", "1", "有效", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1");
            string[] all = Enumerable.Repeat("1", 22).ToArray();
            // Every value is "1", so there is nothing to set and no request is sent.
            dal.UpdateUserMarketing("1003", all[0], all[1], all[2], all[3], all[4], all[5], all[6], all[7], all[8], all[9], all[10], all[11], all[12], all[13], all[14], all[15], all[16], all[17], all[18], all[19], all[20], all[21]);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(2, requests.Length);
            // Email and address changes also stamp their update time with getdate(). The
            // parameters follow the clause order, with @UserID last.
            Assert.Equal("Update userMarketing set  EmailValidName=@EmailValidName,EmailUpdateTime=getdate() ,City=@City ,AddressValidName=@AddressValidName,AddressUpdateTime=getdate() ,Label10=@Label10 ,Memo=@Memo where UserID=@UserID", requests[0].Text);
            Assert.Equal(new object[] { "有效", "北京", "无效", "标签", DBNull.Value, "1001" }, requests[0].Parameters.Select(p => p.Value));
            Assert.Equal("Update userMarketing set  SMSValidName=@SMSValidName,MobileUpdateTime=getdate()  where UserID=@UserID", requests[1].Text);
        }
    }
}
