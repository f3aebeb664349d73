/*
 * Checks that MailReceiveAttachDAL adds, lists and deletes mail attachments. Each database call is
 * stubbed on the shared Server first, and the requests it records are then read back in call
 * order.
 */
using System.Linq;
using Selnotec.ERP.DAL.Mail;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Mail
{
    public class MailReceiveAttachDALTests : StandInTest
    {
        public MailReceiveAttachDALTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AddsAnAttachmentGivingItsNewIdListsAndDeletesThem()
        {
            Server.Procedure("ProcMailReceiveAttachmentInsert", "@FileID int output, @MailID int, @FileSavedName nvarchar(200), @FileName nvarchar(200), @FileDirectory nvarchar(200), @FileExt varchar(10), @UserCode varchar(50)",
                call => new Answer { Outputs = { ["@FileID"] = 88 } });
            Server.Query("select * from MailReceiveAttachment where MailID=@MailID", call => Answer.Rows(Data.Table("FileID,FileName", Data.Row(88, "合同.pdf"))));
            Server.Procedure("ProcMailReceiveAttachmentDelete", "@FileID int", call => Answer.Affected(1));

            MailReceiveAttachDAL dal = new MailReceiveAttachDAL();
            // The insert returns the procedure's @FileID output as a string, so 88 comes back as
            // "88". The leading 0 goes to the output parameter and is not among the checked
            // inputs.
            Assert.Equal("88", dal.AddMailReceiveAttachmentInsert(0, 501, "f8a1.pdf", "合同.pdf", "/mail/2026", ".pdf", "u01"));
            Assert.Equal("合同.pdf", dal.GetMailAttachmentList("501").Rows[0]["FileName"]);
            dal.DeleteMailAttachmentList(88);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { 501, "f8a1.pdf", "合同.pdf", "/mail/2026", ".pdf", "u01" }, new[] { "@MailID", "@FileSavedName", "@FileName", "@FileDirectory", "@FileExt", "@UserCode" }.Select(n => requests[0][n]));
            // The list call takes the mail ID as text and sends it on unchanged, whereas the
            // delete sends an int.
            Assert.Equal("501", requests[1]["@MailID"]);
            Assert.Equal(88, requests[2]["@FileID"]);
        }
    }
}
