/*
 * Checks that Records.Add returns the @RecordID output and that Edit links that id to an order. It
 * also checks that the List overloads pick their procedure by argument type: a long goes to
 * ProcRecordsListByFormCode and an int to ProcRecordsListByUserID.
 */
using Selnotec.ERP.DAL.Order;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Order
{
    public class RecordsTests : StandInTest
    {
        public RecordsTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void AddGivesTheNewRecordIdAndEditAndListsUseIt()
        {
            Server.Procedure("ProcRecordsInsert", "@CsNo nvarchar(20), @Direction nvarchar(10), @PhoneNumber nvarchar(30), @RecordPath nvarchar(200), @RecordID int output", call => Data.Outputs("@RecordID", 88));
            Server.Procedure("ProcRecordsUpdate", "@RecordID int, @FormCode bigint", call => Answer.Affected(1));
            Server.Procedure("ProcRecordsListByFormCode", "@FormCode bigint", call => Data.One("RecordID", 88));
            Server.Procedure("ProcRecordsListByUserID", "@UserID int", call => Data.One("RecordID", 89));

            Records dal = new Records();
            int id = dal.Add("E01", "in", "13800000000", "/rec/1.wav");
            dal.Edit(id, 2012345);

            Assert.Equal(88, id);
            // The L suffix selects the form-code overload, while the plain int 1001 below selects
            // the user overload.
            Assert.Equal(88, dal.List(2012345L).First());
            Assert.Equal(89, dal.List(1001).First());
            // The output @RecordID is sent as DBNull.Value and only filled by the procedure's
            // answer.
            Assert.Equal(new object[] { "E01", "in", "13800000000", "/rec/1.wav", System.DBNull.Value }, Server.Requests[0].Values());
            Assert.Equal(new object[] { 88, 2012345L }, Server.Requests[1].Values());
            // The form-code list runs on the SelnotecQuery database.
            Assert.Equal("SelnotecQuery", Server.Requests[2].Database);
            Assert.Equal(1001, Server.Requests[3]["@UserID"]);
        }
    }
}
