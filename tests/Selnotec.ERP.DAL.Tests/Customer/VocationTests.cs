using System.Data.SqlClient;
using Selnotec.ERP.DAL.Customer;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Customer
{
    public class VocationTests : StandInTest
    {
        public VocationTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AddsRenamesAndListsVocations()
        {
            Server.Query("INSERT INTO [Vocation]([VocationName]) VALUES (@VocationName)", call => Answer.Affected(1));
            // The id is expected inside the UPDATE text itself, while the name still goes as
            // @VocationName.
            Server.Query("UPDATE [Vocation] SET [VocationName] = @VocationName WHERE VocationID =4", call => Answer.Affected(1));
            // The one registered SELECT is expected to feed both GetAll's DataSet and ListAll's
            // reader.
            Server.Query("SELECT [VocationID],[VocationName]FROM [Vocation]", call => Answer.Rows(Data.Table("VocationID,VocationName", Data.Row(4, "教师"))));

            Vocation dal = new Vocation();
            dal.Add("医生");
            // A null name is sent as an empty string, as the assertion on Requests[1] shows.
            dal.Edit(4, null);
            Assert.Equal("教师", dal.GetAll().Tables[0].Rows[0]["VocationName"]);
            using (SqlDataReader reader = dal.ListAll())
            {
                Assert.True(reader.Read());
                Assert.Equal(4, reader["VocationID"]);
            }

            Assert.Equal("医生", Server.Requests[0]["@VocationName"]);
            Assert.Equal("", Server.Requests[1]["@VocationName"]);
        }
    }
}
