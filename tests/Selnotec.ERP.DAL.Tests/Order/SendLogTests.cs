/*
 * Checks the send log data class against one insert procedure and one ordered select. Add must
 * send its six arguments in the declared order, and GetBySendCode must bind the send code and
 * return the answered row.
 */
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class SendLogTests : StandInTest
    {
        public SendLogTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void AddWritesTheLogAndGetBySendCodeReadsItInOrder()
        {
            Server.Procedure("ProcSendLogInsert", "@FormCode bigint, @SendCode nvarchar(50), @Operater nvarchar(50), @IP nvarchar(20), @LogTxt nvarchar(500), @TypeID int", call => Answer.Affected(1));
            Server.Query("FROM SendLog WHERE sendCode=@SendCode ORDER BY LogID ASC", call => Answer.Rows(Data.Table("LogID,LogTxt", Data.Row(1, "出库"))));

            SendLog dal = new SendLog();
            dal.Add(2012345, "S001", "库管", "10.0.0.1", "出库", 2);

            Assert.Equal("出库", dal.GetBySendCode("S001").Tables[0].Rows[0]["LogTxt"]);
            // The form code 2012345 is expected back as a long, matching the bigint @FormCode.
            Assert.Equal(new object[] { 2012345L, "S001", "库管", "10.0.0.1", "出库", 2 }, Server.Requests[0].Values());
            Assert.Equal("S001", Server.Requests[1]["@SendCode"]);
        }
    }
}
