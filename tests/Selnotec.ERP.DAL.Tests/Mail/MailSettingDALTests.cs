/*
 * Checks that MailSettingDAL passes all seven mail settings to the insert procedure in order and
 * reads them back from the MailSetting table.
 */
using System.Linq;
using Selnotec.ERP.DAL.Mail;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Mail
{
    public class MailSettingDALTests : StandInTest
    {
        public MailSettingDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AddsAndReadsTheMailSetting()
        {
            Server.Procedure("ProcMailSettingInsert", "@Pop3Server varchar(100), @SmtpServer varchar(100), @UserCode varchar(50), @Password varchar(50), @MailFrom varchar(100), @MailFromName nvarchar(50), @MailCount varchar(10)", call => Answer.Affected(1));
            // GetMailSetting selects the whole table with no filter, so one fragment serves it.
            Server.Query("select * from MailSetting", call => Answer.Rows(Data.Table("SmtpServer,MailFrom", Data.Row("smtp.x.com", "kf@x.com"))));

            MailSettingDAL dal = new MailSettingDAL();
            dal.AddMailSetting("pop.x.com", "smtp.x.com", "kf", "pw", "kf@x.com", "客服", "20");
            Assert.Equal("kf@x.com", dal.GetMailSetting().Rows[0]["MailFrom"]);

            // Every argument is sent under its matching parameter as given, and the mail count
            // stays text.
            Assert.Equal(new object[] { "pop.x.com", "smtp.x.com", "kf", "pw", "kf@x.com", "客服", "20" },
                new[] { "@Pop3Server", "@SmtpServer", "@UserCode", "@Password", "@MailFrom", "@MailFromName", "@MailCount" }.Select(n => Server.Requests[0][n]));
        }
    }
}
