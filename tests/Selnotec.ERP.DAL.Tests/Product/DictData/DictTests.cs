/*
 * Reads the dictionary whole, by root and by category through Dict, and checks that each read
 * calls its own procedure once, in order.
 */
using System.Linq;
using Selnotec.ERP.DAL.Product.DictData;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product.DictData
{
    public class DictTests : StandInTest
    {
        public DictTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void TheDictionaryIsReadWholeByRootAndByCategory()
        {
            Server.Procedure("ProcDictSelect", "", call => Answer.Rows(Data.Table("RootCode", Data.Row("A"), Data.Row("B"))));
            // Echoes the root code into the returned row, so the RootName check also shows that
            // the argument arrived.
            Server.Procedure("ProcDictSelectByRootCode", "@RootCode char(1)", call => Answer.Rows(Data.Table("RootCode,RootName", Data.Row(call["@RootCode"], "上衣"))));
            Server.Procedure("ProcDictSelectCategory", "", call => Data.One("CategoryCode", "1"));

            Dict dict = new Dict();
            Assert.Equal(2, dict.GetAllDict().Tables[0].Rows.Count);
            Assert.Equal("上衣", dict.GetProductDict("A").Tables[0].Rows[0]["RootName"]);
            Assert.Equal("1", dict.GetProductCategory().Tables[0].Rows[0][0]);

            // Procedure names are recorded as bare text.
            Assert.Equal(new[] { "ProcDictSelect", "ProcDictSelectByRootCode", "ProcDictSelectCategory" }, Server.Requests.Select(r => r.Text));
            // Only the by-root read has a parameter.
            Assert.Equal("A", Server.Requests[1]["@RootCode"]);
        }
    }
}
