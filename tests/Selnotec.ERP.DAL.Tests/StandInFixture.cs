using System;
using System.Configuration;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests
{
    /// <summary>
    /// Starts the stand-in SQL Server once for the run, on the address and port the tests'
    /// configuration names.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public StandInFixture()
        {
            Server = new StandInServer(ConfigurationManager.AppSettings["StandInAddress"], int.Parse(ConfigurationManager.AppSettings["StandInPort"]));
            Server.Start();
        }

        public StandInServer Server { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }

    /// <summary>
    /// Base of the DAL tests: one shared stand-in, its declarations and record cleared before each test.
    /// </summary>
    [Collection("StandIn")]
    public abstract class StandInTest
    {
        protected StandInTest(StandInFixture fixture)
        {
            Server = fixture.Server;
            Server.Clear();
            ServerConnection.CurrentServer = "Selnotec";
        }

        protected StandInServer Server { get; private set; }
    }
}
