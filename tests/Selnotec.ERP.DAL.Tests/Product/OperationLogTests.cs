/*
 * Writes one operation log row and reads the logs of one SKU code, checking the parameters of both
 * SQL texts.
 */
using System.Linq;
using Selnotec.ERP.DAL.Product;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class OperationLogTests : StandInTest
    {
        public OperationLogTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ALogIsWrittenAndTheLogsOfAnSkuAreRead()
        {
            Server.Query("INSERT INTO ProductOperationLog(ProductCode,ClothesCode,OperType,Recorder,Desp)", call => Answer.Affected(1));
            // Matched by the SKU filter and the newest-first ordering on logid.
            Server.Query("from ProductOperationLog where ClothesCode=@ClothesCode order by logid desc",
                call => Answer.Rows(Data.Table("LogId,OperType,Recorder,LogTime,Desp", Data.Row(9, 1, "li", new System.DateTime(2026, 12, 1), "上架"))));

            OperationLog log = new OperationLog();
            log.Insert("1000001", "10000011", 1, "li", "上架");
            var logs = log.GetLogs("10000011");
            // A null SKU code is read too.
            log.GetLogs(null);

            // GetLogs returns a table rather than a data set.
            Assert.Equal("上架", logs.Rows[0]["Desp"]);
            Request[] requests = Server.Requests.ToArray();
            // The insert sends its five values in column order.
            Assert.Equal(new object[] { "1000001", "10000011", 1, "li", "上架" }, requests[0].Parameters.Select(p => p.Value));
            Assert.Equal("10000011", requests[1]["@ClothesCode"]);
            // The null SKU code arrives as an empty @ClothesCode.
            Assert.Equal("", requests[2]["@ClothesCode"]);
        }
    }
}
