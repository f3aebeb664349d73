/*
 * Checks three things in DBConn: how it derives its connection strings from the static
 * ServerConnection.CurrentServer, how the switchable string is read from the config table and
 * cached, and how connections are shared inside a unit of work. The tests change static state, so
 * each assertion depends on the value set just before it.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    public class DBConnTests : StandInTest
    {
        public DBConnTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Compares catalogs rather than whole strings, so only the database each server selects is
        /// checked.
        /// </summary>
        private static string Catalog(string connString)
        {
            return new SqlConnectionStringBuilder(connString).InitialCatalog;
        }

        [Fact]
        public void CurrentServerPicksTheMainAndReadOnlyStrings()
        {
            ServerConnection.CurrentServer = "BelveNix";
            Assert.Equal("BelveNix", Catalog(DBConn.ConnString));
            Assert.Equal("BelveNixQuery", Catalog(DBConn.ReadOnlyConnString));

            // The server name is matched without regard to case, and the catalog keeps its own
            // casing.
            ServerConnection.CurrentServer = "belvenix";
            Assert.Equal("BelveNix", Catalog(DBConn.ConnString));

            ServerConnection.CurrentServer = "SELNOTEC";
            Assert.Equal("Selnotec", Catalog(DBConn.ConnString));
            Assert.Equal("SelnotecQuery", Catalog(DBConn.ReadOnlyConnString));

            // An empty server yields an empty main string and no read-only string at all.
            ServerConnection.CurrentServer = "";
            Assert.Equal(string.Empty, DBConn.ConnString);
            Assert.Null(DBConn.ReadOnlyConnString);
        }

        [Fact]
        public void SwitchableStringFallsBackToTheMainStringAfterThreeFailedReadsThenReadsTheConfigTable()
        {
            // Clears the cached value through reflection, so the next read queries the config
            // table again instead of returning an earlier result.
            typeof(DBConn).GetField("switchableConnString", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            Assert.Equal(DBConn.ConnString, DBConn.SwitchableConnString);
            // With no answer registered for the config query, three attempts are recorded before
            // the main string is returned.
            Assert.Equal(3, Server.Requests.Count(r => r.Text.Contains("from [config] where ConfigId='ReadOnlyConnString'")));

            string readOnly = DBConn.SelnotecReadOnlyConnString;
            Server.Query("select ConfigValue from [config] where ConfigId='ReadOnlyConnString'", call => Answer.Scalar(readOnly));
            Assert.Equal(readOnly, DBConn.SwitchableConnString);
            Assert.Equal(readOnly, DBConn.SwitchableConnString);
            // Three failed reads plus one successful read make four requests; the repeated read
            // comes from the cache and adds none.
            Assert.Equal(4, Server.Requests.Count);
        }

        [Fact]
        public void GetConnectionHandsOutTheUnitOfWorksOpenConnectionElseANewOne()
        {
            SqlConnection outside = DBConn.CurrentConnection;
            Assert.Equal(ConnectionState.Closed, outside.State);
            Assert.False(DBConn.IsInUnitOfWork);

            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                SqlConnection inside = DBConn.CurrentConnection;
                Assert.Equal(ConnectionState.Open, inside.State);
                // Inside the unit of work, GetConnection ignores the string passed and hands back
                // the unit's already open connection.
                Assert.Same(inside, DBConn.GetConnection(DBConn.CustomerConnString));
                Assert.NotSame(outside, inside);
                Assert.True(DBConn.IsInUnitOfWork);
            }
            Assert.False(DBConn.IsInUnitOfWork);
        }
    }
}
