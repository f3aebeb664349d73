/*
 * Checks that the education level list can be read both as a data set and as an open reader
 * through the same query, and that the two calls make exactly two requests.
 */
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Customer;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Customer
{
    public class EduLevelTests : StandInTest
    {
        public EduLevelTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ListsTheEducationLevels()
        {
            Server.Query("SELECT [EduLevelID],[EduLevelName] FROM [EduLevel]", call => Answer.Rows(Data.Table("EduLevelID,EduLevelName", Data.Row(1, "本科"), Data.Row(2, "硕士"))));

            EduLevel dal = new EduLevel();
            Assert.Equal("硕士", dal.GetAll().Tables[0].Rows[1]["EduLevelName"]);
            using (SqlDataReader reader = dal.ListAll())
            {
                Assert.True(reader.Read());
                Assert.Equal(1, reader["EduLevelID"]);
            }
            Assert.Equal(2, Server.Requests.Count);
        }
    }
}
