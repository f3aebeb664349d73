/*
 * Checks that the courier login DAL calls its stored procedures with the arguments in order. It
 * also checks that the DAL turns the procedures' outputs and result tables into its return values.
 */
using System.Linq;
using Selnotec.ERP.DAL.DMS;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.DMS
{
    public class loginTests : StandInTest
    {
        public loginTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void CourierLoginsAndPasswordChangeGoThroughTheirProcedures()
        {
            // The @Result output is true only when the old password is "old", so the two calls
            // below give true and then false.
            Server.Procedure("ProcDMSUserPasswordChangeEx", "@UserID nvarchar(20), @ExpressCompanyID int, @OldPassword nvarchar(50), @NewPassword nvarchar(50), @Oper nvarchar(20), @Ip nvarchar(30), @Type int, @Result bit output",
                call => new Answer { Outputs = { ["@Result"] = "old".Equals(call["@OldPassword"]) } });
            Server.Procedure("ProcDMSSubStationUserLogin", "", call => Answer.Rows(Data.Table("UserID,Station", Data.Row(call["@UserID"], 12))));
            // The answer echoes @type back, which shows that UserCheckOut sends its int type as
            // the string "1".
            Server.Procedure("ProcDMSUserLoginEx", "", call => Answer.Rows(Data.Table("UserID,Type", Data.Row(call["@UserID"], call["@type"]))));
            var dal = new login();

            Assert.True(dal.UserChangePassword("u1", 12, "old", "new", "u1", "10.0.0.1", 1));
            Assert.False(dal.UserChangePassword("u1", 12, "bad", "new", "u1", "10.0.0.1", 1));
            Assert.Equal(12, dal.SubUserCheckOut("u2", "pw", "10.0.0.2", "登录").Tables[0].Rows[0]["Station"]);
            Assert.Equal("1", dal.UserCheckOut("u3", "pw", "10.0.0.3", "登录", 1).Tables[0].Rows[0]["Type"]);

            Request[] r = Server.Requests.ToArray();
            // Only the first seven parameters are compared, leaving out the @Result output.
            Assert.Equal(new object[] { "u1", 12, "old", "new", "u1", "10.0.0.1", 1 }, r[0].Parameters.Take(7).Select(p => p.Value));
            // r[1] is the failed password change, so the sub-station login is the third request.
            Assert.Equal(new object[] { "u2", "pw", "10.0.0.2", "登录" }, r[2].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "u3", "pw", "10.0.0.3", "登录", "1" }, r[3].Parameters.Select(p => p.Value));
        }
    }
}
